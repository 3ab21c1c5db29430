/*
 * Installs an add-on by copying its package folder into the client's AddOns tree and then handling
 * each installation file the ard lists. InstallInternal copies to AddOns\<Namespace>\<Name>, then
 * RegisterFiles places shared files in AddOns\<Namespace>\Common and runs regsvr32 for files whose
 * actions ask for COM registration. compareVersion keeps an older shared file from replacing a
 * newer one in Common. A failure in copying or registering is thrown up to
 * ExtensionInstaller.Install, which turns it into a failed status or rethrows it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Tool.Model;
using Tool.Parser;

namespace Evbetix.ClientAgent
{
    /// <summary>
    /// Lightweight add-on installer
    /// </summary>
    class LightweightAddOnInstaller : ExtensionInstaller
    {
        private static ILog logger = LogManager.Instance.GetLogger();

        public LightweightAddOnInstaller() : this(true) { }

        public LightweightAddOnInstaller(bool updatingStatus) : base(updatingStatus) { }

        /// <summary>
        /// Get installation path of add-on
        /// </summary>
        /// <param name="extension">Extension model object</param>
        /// <returns>Installation path</returns>
        protected virtual string GetAddOnInstallationPath(Evbetix.Models.Extension extension)
        {
            string installationPath = Path.GetDirectoryName(B1Client.GetB1ClientInstalledFullPath());
            installationPath = Path.Combine(installationPath, "AddOns");
            string addOnsPath = installationPath;
            installationPath = Path.Combine(installationPath, extension.Namespace);
            installationPath = Path.Combine(installationPath, extension.Name);
            return EnsureWithin(addOnsPath, installationPath);
        }

        protected override string InstallInternal(Evbetix.Models.Extension extension)
        {
            // 1) Copy files
            string installationPath = GetAddOnInstallationPath(extension);
            // extension.Path is by now the folder holding the ard file, set during parsing.
            DirectoryUtils.CopyFolder(extension.Path, installationPath);

            // 2) Register files (installation files, register)
            string commonFolderPath = GetCommonFolderPath(extension);
            try
            {
                RegisterFiles(extension, installationPath, commonFolderPath);
            }
            catch (Exception ex)
            {
                logger.Error("Registering files failed");
                logger.Error(ex.ToString());
                // The rethrow lets Install mark the extension failed; files already copied stay
                // where they are.
                throw;
            }

            // Install stores this folder as the Path of the registered add-on.
            return installationPath;
        }

        private void RegisterFiles(Evbetix.Models.Extension extension, string installationPath, string commonFolderPath)
        {
            foreach (Tool.Model.FileInfo fileInfo in GetExtensionModel(extension).InstallationFiles)
            {
                // A FileName with .. segments that leaves either folder makes EnsureWithin throw
                // IOException.
                string installedFile = EnsureWithin(installationPath, Path.Combine(installationPath, fileInfo.FileName));
                string commonFile = EnsureWithin(commonFolderPath, Path.Combine(commonFolderPath, fileInfo.FileName));
                // A shared file with no actions is copied to Common on every install, with no
                // version check and no registration.
                if (fileInfo.IsShared && fileInfo.Actions.Count <= 0)
                {
                    DirectoryUtils.CopyFile(installedFile, commonFolderPath);
                    continue;
                }
                // A file that is not shared and has no actions is left alone; one with actions
                // registers its copy in the add-on folder.
                foreach (string action in fileInfo.Actions)
                {
                    // The copy decision is repeated for each action; after the first copy the
                    // Common file has the new version, so later actions compare equal and skip
                    // copying.
                    bool commonCopyFlag = fileInfo.IsShared;
                    // Need to determine whether to copy the file
                    if (fileInfo.IsShared && File.Exists(commonFile))
                    {
                        // Get version of old file in common folder
                        FileVersionInfo oldVersionInfo = FileVersionInfo.GetVersionInfo(commonFile);
                        string version1 = oldVersionInfo.FileVersion;
                        // Get version of new file
                        FileVersionInfo newVersionInfo = FileVersionInfo.GetVersionInfo(installedFile);
                        string version2 = newVersionInfo.FileVersion;
                        // Compare version
                        if (compareVersion(version2, version1) <= 0)
                        {
                            commonCopyFlag = false;
                        }
                    }

                    // Copy file
                    if (commonCopyFlag)
                    {
                        DirectoryUtils.CopyFile(installedFile, commonFolderPath);
                    }

                    // Shared files are registered from Common, so the registered copy is the one
                    // in Common, whichever add-on put it there.
                    string filePath = fileInfo.IsShared ? commonFile : installedFile;
                    // Register file if needed
                    if (string.Equals(action, "Register32bit", StringComparison.InvariantCultureIgnoreCase))
                    {
                        RegisterCom(filePath, false);
                    }
                    else if (string.Equals(action, "Register64bit", StringComparison.InvariantCultureIgnoreCase))
                    {
                        RegisterCom(filePath, true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns 1 if v1 is newer, -1 if older and 0 if equal; null sorts below empty and empty
        /// below any other string, and two nulls throw ArgumentException.
        /// </summary>
        private int compareVersion(string v1, string v2)
        {
            if (v1 == null && v2 != null)
            {
                return -1;
            }
            else if (v1 != null && v2 == null)
            {
                return 1;
            }
            else if (v1 == null && v2 == null)
            {
                throw new ArgumentException("Two compared versions cannot be both null");
            }
            else if (v1.Length == 0 && v2.Length == 0)
            {
                return 0;
            }
            else if (v1.Length > 0 && v2.Length == 0)
            {
                return 1;
            }
            else if (v1.Length == 0 && v2.Length > 0)
            {
                return -1;
            }

            char[] delimiter = { '.' };
            // Only the leading numbers count; a file version may go on with build text.
            string[] v1Arr = Regex.Match(v1, @"^\d+(\.\d+)*").Value.Split(delimiter);
            string[] v2Arr = Regex.Match(v2, @"^\d+(\.\d+)*").Value.Split(delimiter);
            int len1 = v1Arr.Length;
            int len2 = v2Arr.Length;
            // The loop ends only through a return: at the first differing part, or when both
            // arrays run out.
            for (int i = 0; ; ++i)
            {
                if (i < len1 && i < len2)
                {
                    int n1 = Convert.ToInt32(v1Arr[i]);
                    int n2 = Convert.ToInt32(v2Arr[i]);
                    if (n1 != n2)
                    {
                        return n1 > n2 ? 1 : -1;
                    }
                    continue;
                }
                else if (i >= len1 && i >= len2)
                {
                    return 0;
                }
                else if (i >= len1)
                {
                    int n2 = Convert.ToInt32(v2Arr[i]);
                    if (n2 != 0)
                    {
                        return -1;
                    }
                }
                else if (i >= len2)
                {
                    int n1 = Convert.ToInt32(v1Arr[i]);
                    if (n1 != 0)
                    {
                        return 1;
                    }
                }
            }
        }

        /// <summary>
        /// Runs regsvr32 /s on the file and blocks until it exits; a non-zero exit code is logged
        /// and thrown, which fails the install through RegisterFiles.
        /// </summary>
        protected static void RegisterCom(string filePath, bool is64Bit)
        {
            logger.Info("Registering " + filePath);

            string windir = Environment.GetEnvironmentVariable("WINDIR");
            string systemFolderName;
            // 64-bit registration, or any registration on 32-bit Windows, uses system32; 32-bit
            // registration on 64-bit Windows uses the SysWOW64 regsvr32.
            if (is64Bit || !Settings.Is64BitOperatingSystem())
            {
                systemFolderName = "system32";
            }
            else
            {
                systemFolderName = "SysWOW64";
            }
            string regsvrPath = Path.Combine(windir, systemFolderName);
            regsvrPath = Path.Combine(regsvrPath, "regsvr32.exe");
            // The quotes keep a path with spaces in it as one argument.
            ProcessStartInfo startInfo = new ProcessStartInfo(regsvrPath, "/s \"" + filePath + "\"");
            startInfo.UseShellExecute = false;
            using (Process regsvr32 = new Process())
            {
                regsvr32.StartInfo = startInfo;
                regsvr32.Start();
                regsvr32.WaitForExit();
                if (regsvr32.ExitCode == 0)
                {
                    logger.Info("Register COM successfully.");
                }
                else
                {
                    logger.Warn("Register COM failed.");
                    throw new Exception("Failed to register COM, exit code " + regsvr32.ExitCode);
                }
            }
        }
    }
}
