/*
 * Subclasses ExtensionInstaller to reuse its shared install flow; the parameterless constructor
 * turns status updates in SLD on by default.
 */
namespace Evbetix.ClientAgent
{
    /// <summary>
    /// Compatible add-on installer (including extension pack)
    /// </summary>
    class CompatibleAddOnInstaller : ExtensionInstaller
    {
        public CompatibleAddOnInstaller() : this(true) { }

        public CompatibleAddOnInstaller(bool updatingStatus) : base(updatingStatus) { }

        protected override string InstallInternal(Evbetix.Models.Extension extension)
        {
            return null;
        }
        
    }
}
