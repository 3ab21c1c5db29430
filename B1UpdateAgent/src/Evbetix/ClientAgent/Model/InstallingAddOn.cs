namespace Evbetix.ClientAgent.Model
{
    /// <summary>
    /// One add-on waiting to be installed.
    /// </summary>
    public class InstallingAddOn
    {
        private int id;

        /// <summary>
        /// ID of the extension in SLD
        /// </summary>
        public int ID
        {
            get { return id; }
            set { id = value; }
        }
    }
}
