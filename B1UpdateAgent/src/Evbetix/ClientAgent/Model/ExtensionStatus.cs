namespace Evbetix.ClientAgent.Model
{
    /// <summary>
    /// The installation status texts that SLD stores.
    /// </summary>
    internal static class ExtensionStatus
    {
        /// <summary>
        /// The text of a status is the name of its member, such as "UpgradeFailed".
        /// </summary>
        public static string ToString(InstallationStatus status)
        {
            return status.ToString();
        }
    }
}
