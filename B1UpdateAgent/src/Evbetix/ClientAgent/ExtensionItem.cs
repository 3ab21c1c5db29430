using System;

namespace Evbetix.ClientAgent
{
    /// <summary>
    /// Parameterless callback that undoes one completed step; it takes no arguments, so any state
    /// it needs must be captured when it is created.
    /// </summary>
    internal delegate void RollbackAction();

    /// <summary>
    /// Values that represent installation status.
    /// </summary>
    internal enum InstallationStatus
    {
        /// <summary>
        /// Prepare to install.
        /// </summary>
        ToInstall = 0,
        /// <summary>
        /// Installing.
        /// </summary>
        Installing = 1,
        /// <summary>
        /// Installed.
        /// </summary>
        Installed = 2,
        /// <summary>
        /// To Upgrade.
        /// </summary>
        ToUpgrade = 3,
        /// <summary>
        /// Upgrading.
        /// </summary>
        Upgrading = 4,
        /// <summary>
        /// Upgraded.
        /// </summary>
        Upgraded = 5,
        /// <summary>
        /// Prepare to uninstall.
        /// </summary>
        ToUninstall = 6,
        /// <summary>
        /// Uninstalling.
        /// </summary>
        Uninstalling = 7,
        /// <summary>
        /// Uninstalled.
        /// </summary>
        Uninstalled = 8,
        /// <summary>
        /// Installation failed.
        /// </summary>
        InstallationFailed = 9,
        /// <summary>
        /// Upgrade failed.
        /// </summary>
        UpgradeFailed = 10,
        /// <summary>
        /// Uninstallation failed.
        /// </summary>
        UninstallationFailed = 11,
    }

    /// <summary>
    /// Values that represent the extension type.
    /// </summary>
    internal enum ExtensionType
    {
        /// <summary>
        /// Traditional addon.
        /// </summary>
        TraditionalAddOn = 0,
        /// <summary>
        /// LightweightAddon. 
        /// </summary>
        LightweightAddOn,
        /// <summary>
        /// Multiple Version Addon.
        /// </summary>
        MultipleVersionAddOn,
        /// <summary>
        /// EVBETIXScript.
        /// </summary>
        EVBETIXScript,
        /// <summary>
        /// Unknown.
        /// </summary>
        Unknown
    }
}
