using System.Collections.Generic;

namespace Tool.Model
{
    /// <summary>
    /// An add-on as its .ard file describes it.
    /// </summary>
    public class Extension
    {
        private string name;
        private string version;
        private string vendor;
        private string partnerNamespace;
        private string contactData;
        private string group;
        private string type;
        private string schemaVersion;
        private Mode mode;
        private string addonExecutable;
        private string addonExecutableSignature;
        private string installer;
        private string installerSignature;
        private string installerParameters;
        private string installerParamsFile;
        private string installerParamsFileSignature;
        private string upgrader;
        private string upgraderSignature;
        private string upgraderParameters;
        private string upgraderParamsFile;
        private string upgraderParamsFileSignature;
        private string uninstaller;
        private string uninstallerSignature;
        private string uninstallerParameters;
        private string uninstallerParamsFile;
        private string uninstallerParamsFileSignature;
        private bool silentInstall;
        private bool silentUpgrade;
        private bool silentUninstall;
        private int installEstimatedTime;
        private int upgradeEstimatedTime;
        private int uninstallEstimatedTime;
        private bool autoAssign;
        private bool visible;
        private bool selfUpgrade;
        private bool multiVersion;
        private List<Validity> validities;
        private List<Property> repositoryProperties;
        private List<Property> deploymentProperties;
        private List<Property> assignmentProperties;
        private List<FileInfo> installationFiles;
        private List<FileInfo> uninstallationFiles;

        public Extension(string name, string version, string vendor, string partnerNamespace,
            string contactData, string group, string type, string schemaVersion, Mode mode,
            string addonExecutable, string addonExecutableSignature, string installer,
            string installerSignature, string installerParameters, string installerParamsFile,
            string installerParamsFileSignature, string upgrader, string upgraderSignature,
            string upgraderParameters, string upgraderParamsFile, string upgraderParamsFileSignature,
            string uninstaller, string uninstallerSignature, string uninstallerParameters,
            string uninstallerParamsFile, string uninstallerParamsFileSignature, bool silentInstall,
            bool silentUpgrade, bool silentUninstall, int installEstimatedTime, int upgradeEstimatedTime,
            int uninstallEstimatedTime, bool autoAssign, bool visible, bool selfUpgrade, bool multiVersion,
            List<Validity> validities, List<Property> repositoryProperties,
            List<Property> deploymentProperties, List<Property> assignmentProperties,
            List<FileInfo> installationFiles, List<FileInfo> uninstallationFiles)
        {
            this.name = name;
            this.version = version;
            this.vendor = vendor;
            this.partnerNamespace = partnerNamespace;
            this.contactData = contactData;
            this.group = group;
            this.type = type;
            this.schemaVersion = schemaVersion;
            this.mode = mode;
            this.addonExecutable = addonExecutable;
            this.addonExecutableSignature = addonExecutableSignature;
            this.installer = installer;
            this.installerSignature = installerSignature;
            this.installerParameters = installerParameters;
            this.installerParamsFile = installerParamsFile;
            this.installerParamsFileSignature = installerParamsFileSignature;
            this.upgrader = upgrader;
            this.upgraderSignature = upgraderSignature;
            this.upgraderParameters = upgraderParameters;
            this.upgraderParamsFile = upgraderParamsFile;
            this.upgraderParamsFileSignature = upgraderParamsFileSignature;
            this.uninstaller = uninstaller;
            this.uninstallerSignature = uninstallerSignature;
            this.uninstallerParameters = uninstallerParameters;
            this.uninstallerParamsFile = uninstallerParamsFile;
            this.uninstallerParamsFileSignature = uninstallerParamsFileSignature;
            this.silentInstall = silentInstall;
            this.silentUpgrade = silentUpgrade;
            this.silentUninstall = silentUninstall;
            this.installEstimatedTime = installEstimatedTime;
            this.upgradeEstimatedTime = upgradeEstimatedTime;
            this.uninstallEstimatedTime = uninstallEstimatedTime;
            this.autoAssign = autoAssign;
            this.visible = visible;
            this.selfUpgrade = selfUpgrade;
            this.multiVersion = multiVersion;
            this.validities = validities;
            this.repositoryProperties = repositoryProperties;
            this.deploymentProperties = deploymentProperties;
            this.assignmentProperties = assignmentProperties;
            this.installationFiles = installationFiles;
            this.uninstallationFiles = uninstallationFiles;
        }

        /// <summary>
        /// Name of the add-on
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Version of the add-on
        /// </summary>
        public string Version
        {
            get { return version; }
        }

        /// <summary>
        /// Name of the partner that made the add-on
        /// </summary>
        public string Vendor
        {
            get { return vendor; }
        }

        /// <summary>
        /// Namespace of the partner
        /// </summary>
        public string PartnerNamespace
        {
            get { return partnerNamespace; }
        }

        /// <summary>
        /// Contact data of the partner
        /// </summary>
        public string ContactData
        {
            get { return contactData; }
        }

        /// <summary>
        /// Group of the add-on
        /// </summary>
        public string Group
        {
            get { return group; }
        }

        /// <summary>
        /// Type of the registration data
        /// </summary>
        public string Type
        {
            get { return type; }
        }

        /// <summary>
        /// Schema version of the registration data
        /// </summary>
        public string SchemaVersion
        {
            get { return schemaVersion; }
        }

        /// <summary>
        /// Where the add-on may run
        /// </summary>
        public Mode Mode
        {
            get { return mode; }
        }

        /// <summary>
        /// File name of the add-on's executable
        /// </summary>
        public string AddonExecutable
        {
            get { return addonExecutable; }
        }

        /// <summary>
        /// Signature of the add-on's executable
        /// </summary>
        public string AddonExecutableSignature
        {
            get { return addonExecutableSignature; }
        }

        /// <summary>
        /// File name of the installer
        /// </summary>
        public string Installer
        {
            get { return installer; }
        }

        /// <summary>
        /// Signature of the installer
        /// </summary>
        public string InstallerSignature
        {
            get { return installerSignature; }
        }

        /// <summary>
        /// Command line parameters of the installer
        /// </summary>
        public string InstallerParameters
        {
            get { return installerParameters; }
        }

        /// <summary>
        /// Package file of the installer
        /// </summary>
        public string InstallerParamsFile
        {
            get { return installerParamsFile; }
        }

        /// <summary>
        /// Signature of the installer's package file
        /// </summary>
        public string InstallerParamsFileSignature
        {
            get { return installerParamsFileSignature; }
        }

        /// <summary>
        /// File name of the upgrader
        /// </summary>
        public string Upgrader
        {
            get { return upgrader; }
        }

        /// <summary>
        /// Signature of the upgrader
        /// </summary>
        public string UpgraderSignature
        {
            get { return upgraderSignature; }
        }

        /// <summary>
        /// Command line parameters of the upgrader
        /// </summary>
        public string UpgraderParameters
        {
            get { return upgraderParameters; }
        }

        /// <summary>
        /// Package file of the upgrader
        /// </summary>
        public string UpgraderParamsFile
        {
            get { return upgraderParamsFile; }
        }

        /// <summary>
        /// Signature of the upgrader's package file
        /// </summary>
        public string UpgraderParamsFileSignature
        {
            get { return upgraderParamsFileSignature; }
        }

        /// <summary>
        /// File name of the uninstaller
        /// </summary>
        public string Uninstaller
        {
            get { return uninstaller; }
        }

        /// <summary>
        /// Signature of the uninstaller
        /// </summary>
        public string UninstallerSignature
        {
            get { return uninstallerSignature; }
        }

        /// <summary>
        /// Command line parameters of the uninstaller
        /// </summary>
        public string UninstallerParameters
        {
            get { return uninstallerParameters; }
        }

        /// <summary>
        /// Package file of the uninstaller
        /// </summary>
        public string UninstallerParamsFile
        {
            get { return uninstallerParamsFile; }
        }

        /// <summary>
        /// Signature of the uninstaller's package file
        /// </summary>
        public string UninstallerParamsFileSignature
        {
            get { return uninstallerParamsFileSignature; }
        }

        /// <summary>
        /// Whether the installer runs silently
        /// </summary>
        public bool SilentInstall
        {
            get { return silentInstall; }
        }

        /// <summary>
        /// Whether the upgrader runs silently
        /// </summary>
        public bool SilentUpgrade
        {
            get { return silentUpgrade; }
        }

        /// <summary>
        /// Whether the uninstaller runs silently
        /// </summary>
        public bool SilentUninstall
        {
            get { return silentUninstall; }
        }

        /// <summary>
        /// Estimated time of the installation
        /// </summary>
        public int InstallEstimatedTime
        {
            get { return installEstimatedTime; }
        }

        /// <summary>
        /// Estimated time of the upgrade
        /// </summary>
        public int UpgradeEstimatedTime
        {
            get { return upgradeEstimatedTime; }
        }

        /// <summary>
        /// Estimated time of the uninstallation
        /// </summary>
        public int UninstallEstimatedTime
        {
            get { return uninstallEstimatedTime; }
        }

        /// <summary>
        /// Whether the add-on is assigned automatically
        /// </summary>
        public bool AutoAssign
        {
            get { return autoAssign; }
        }

        /// <summary>
        /// Whether the add-on is visible
        /// </summary>
        public bool Visible
        {
            get { return visible; }
        }

        /// <summary>
        /// Whether the add-on upgrades itself
        /// </summary>
        public bool SelfUpgrade
        {
            get { return selfUpgrade; }
        }

        /// <summary>
        /// Whether several versions of the add-on may be installed
        /// </summary>
        public bool MultiVersion
        {
            get { return multiVersion; }
        }

        /// <summary>
        /// Version ranges of the client that the add-on supports
        /// </summary>
        public List<Validity> Validities
        {
            get { return validities; }
        }

        /// <summary>
        /// Properties of the repository
        /// </summary>
        public List<Property> RepositoryProperties
        {
            get { return repositoryProperties; }
        }

        /// <summary>
        /// Properties of the deployment
        /// </summary>
        public List<Property> DeploymentProperties
        {
            get { return deploymentProperties; }
        }

        /// <summary>
        /// Properties of the assignment
        /// </summary>
        public List<Property> AssignmentProperties
        {
            get { return assignmentProperties; }
        }

        /// <summary>
        /// Files of the installation
        /// </summary>
        public List<FileInfo> InstallationFiles
        {
            get { return installationFiles; }
        }

        /// <summary>
        /// Files of the uninstallation
        /// </summary>
        public List<FileInfo> UninstallationFiles
        {
            get { return uninstallationFiles; }
        }
    }
}
