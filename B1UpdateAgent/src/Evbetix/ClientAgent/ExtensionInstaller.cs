/*
 * Drives one extension install from start to end and holds the steps all installer kinds share.
 * Install reports Installing, parses the ard file through GetExtensionModel, calls the subclass's
 * InstallInternal, reports Installed, then registers the add-on with the path InstallInternal
 * returned. The parse caches the ard model in the instance and overwrites Namespace,
 * ExecutableFile and Path on the passed extension, so InstallInternal and CreateAddOn depend on it
 * having run first. The updatingStatus flag picks the failure mode: report InstallationFailed to
 * SLD and return, or rethrow to the caller. Paths built from package or ard data go through
 * EnsureWithin.
 */
using System;
using System.IO;
using Ionic.Zip;
using Evbetix.ClientAgent.Model;
using Tool.Model;
using Tool.Parser;

namespace Evbetix.ClientAgent
{
    /// <summary>
    /// Extension installer
    /// </summary>
    abstract class ExtensionInstaller
    {
        /// <summary>
        /// Ard model from the first successful parse; GetExtensionModel fills it and then returns
        /// it unchanged on every later call of this instance.
        /// </summary>
        private Tool.Model.Extension ext;

        private static ILog logger = LogManager.Instance.GetLogger();

        /// <summary>
        /// True: failures go to SLD as InstallationFailed and Install returns quietly. False: no
        /// SLD calls are made and failures are thrown.
        /// </summary>
        private bool updatingStatus;

        public ExtensionInstaller(bool updatingStatus)
        {
            this.updatingStatus = updatingStatus;
        }

        /// <summary>
        /// Install extension
        /// </summary>
        public virtual void Install(Evbetix.Models.Extension extension)
        {
            // 1) Updating extension installation status
            if (updatingStatus)
            {
                // OData.UpdateStatus logs and swallows its own errors, so an unreachable SLD does
                // not stop the install.
                OData.UpdateStatus(extension.ID, InstallationStatus.Installing);
            }

            // 2) Installing extension
            string path = null;
            try
            {
                if (!ParseRegistrationFile(extension))
                {
                    if (updatingStatus)
                    {
                        // If failed, update status
                        OData.UpdateStatus(extension.ID, InstallationStatus.InstallationFailed);
                        // Returning here also skips the Installed update and the registration;
                        // GetExtensionModel has already logged the cause.
                        return;
                    }
                    else
                    {
                        throw new Exception("Parsing ard file failed.");
                    }
                }

                path = InstallInternal(extension);
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());

                // If failed, update status
                if (updatingStatus)
                {
                    OData.UpdateStatus(extension.ID, InstallationStatus.InstallationFailed);
                    return;
                }
                else
                {
                    throw;
                }
            }

            // 3) Update extension installation status
            if (updatingStatus)
            {
                OData.UpdateStatus(extension.ID, InstallationStatus.Installed);
            }

            // 4) Registration
            try
            {
                // Registration failures are logged; the add-on still counts as installed in SLD.
                InstalledAddOn iao = CreateAddOn(extension);
                iao.Path = path;
                ExtensionRegistration.Register(iao);
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Read extension ard file and fill the missing properties of extension model object.
        /// </summary>
        /// <returns>true: success, false: failed.</returns>
        private bool ParseRegistrationFile(Evbetix.Models.Extension extension)
        {
            if (null == GetExtensionModel(extension))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Install extension
        /// </summary>
        /// <param name="extension">Extension model object</param>
        /// <returns>Installation path.</returns>
        protected abstract string InstallInternal(Evbetix.Models.Extension extension);

        /// <summary>
        /// Builds &lt;client folder&gt;\AddOns\&lt;Namespace&gt;\Common; a Namespace such as ..\..
        /// climbs out of AddOns and EnsureWithin throws IOException, and a null Namespace makes
        /// Path.Combine throw ArgumentNullException.
        /// </summary>
        protected string GetCommonFolderPath(Evbetix.Models.Extension extension)
        {
            string installationPath = Path.GetDirectoryName(B1Client.GetB1ClientInstalledFullPath());
            installationPath = Path.Combine(installationPath, "AddOns");
            string addOnsPath = installationPath;
            installationPath = Path.Combine(installationPath, extension.Namespace);
            installationPath = Path.Combine(installationPath, "Common");
            return EnsureWithin(addOnsPath, installationPath);
        }

        /// <summary>
        /// Returns the given path if it resolves to a location below the base folder, otherwise throws.
        /// </summary>
        internal static string EnsureWithin(string baseDir, string path)
        {
            // The trailing separator makes a sibling such as C:\B1\AddOnsX fail the prefix test
            // against C:\B1\AddOns, and the base folder itself fails too, since its full path
            // lacks that separator.
            string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath resolves .. segments, e.g. C:\B1\AddOns\a\..\..\x becomes C:\B1\x, which
            // then fails the test.
            string full = Path.GetFullPath(path);
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Path '" + path + "' is outside of folder '" + baseDir + "'.");
            }
            // Returns the path as given, not its resolved full form.
            return path;
        }

        protected Tool.Model.Extension GetExtensionModel(Evbetix.Models.Extension extension)
        {
            if (null == ext)
            {
                // Runs outside the try below, so an exception here, such as a Path that is neither
                // a .zip file nor an existing folder, reaches the catch in Install instead of
                // producing null.
                string ardFile = GetArdFile(extension.Path);
                if (null == ardFile)
                {
                    logger.Error("Ard file does not exist");
                    return null;
                }

                try
                {
                    ArdParser parser = new ArdParser();
                    Tool.Model.Extension ardExtension = parser.parse(ardFile);
                    // Replaces SLD values with ard data; Path becomes the folder holding the ard
                    // file, which for a zip package is the temp extraction folder, so
                    // InstallInternal copies from there.
                    extension.Namespace = ardExtension.PartnerNamespace;
                    extension.ExecutableFile = ardExtension.AddonExecutable;
                    extension.Path = Path.GetDirectoryName(ardFile);
                    // Cached only after the whole parse succeeds, so a failed parse is tried again
                    // on the next call.
                    ext = ardExtension;
                }
                catch (Exception ex)
                {
                    logger.Error("Failed to parse ard file");
                    logger.Error(ex.ToString());
                    return null;
                }
            }

            return ext;
        }

        /// <summary>
        /// Get the path of the ard file, extracting a zip package first if needed.
        /// </summary>
        private string GetArdFile(string path)
        {
            string[] files = null;
            if (File.Exists(path) && path.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
            {
                // Zip file
                // Every run extracts to a new random temp folder.
                string tempDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                // Every entry is checked before ExtractAll, so a single entry such as ..\x.dll
                // throws IOException before any file of the package is written.
                using (ZipFile zipFile = new ZipFile(path))
                {
                    foreach (ZipEntry entry in zipFile)
                    {
                        EnsureWithin(tempDir, Path.Combine(tempDir, entry.FileName));
                    }
                    zipFile.ExtractAll(tempDir);
                }
                // Searches only the top level of the extracted folder; an ard file in a subfolder
                // is not found.
                files = Directory.GetFiles(tempDir, "*.ard");
                if (files.Length <= 0)
                {
                    return null;
                }
            }
            else
            {
                files = Directory.GetFiles(path, "*.ard");
                if (files.Length <= 0)
                {
                    return null;
                }
            }

            // When there are several ard files, the first one that Directory.GetFiles returns is
            // used.
            return files[0];
        }

        private InstalledAddOn CreateAddOn(Evbetix.Models.Extension extension)
        {
            // ID, Name and Version come from SLD; Namespace and ExecutableFile were set from the
            // ard file by GetExtensionModel.
            InstalledAddOn iao = new InstalledAddOn();
            iao.Common = new CommonData();
            iao.Common.ID = extension.ID;
            iao.Name = extension.Name;
            iao.Version = extension.Version;
            iao.ExecutableFile = extension.ExecutableFile;
            iao.Namespace = extension.Namespace;
            return iao;
        }
    }
}
