/*
 * Talks to SLD over OData on behalf of this machine: it reads the deployed extensions, and reads
 * and writes the status of this machine's installation of an extension. One static context is
 * created lazily on first use and signed in through single sign-on. The installation queries
 * filter by the upper-cased local host name. The query methods log and swallow errors and answer
 * null or false instead, so a caller sees an outage as a missing result.
 */
using Evbetix.ClientAgent.Model;
using System.Collections.Generic;
namespace Evbetix.ClientAgent
{
    /// <summary>
    /// Class for accessing SLD.
    /// </summary>
    class OData
    {
        /// <summary>
        /// Null until Initialize completes; static, so shared by all calls in the process.
        /// </summary>
        private static ODataClient.ODataContext context;
        private static string hostname;
        private static ILog logger = LogManager.Instance.GetLogger();

        /// <summary>
        /// Initialize the context of OData
        /// </summary>
        public static void Initialize()
        {
            // Settings.GetSldUri gives null when the registry holds no valid SLD address.
            ODataClient.ODataContext newContext = new ODataClient.ODataContext(Settings.GetSldUri(), "2.5");
            newContext.Initialize();
            ODataClient.SingleSignOn singleSignOn = new ODataClient.SingleSignOn(newContext);
            singleSignOn.LogIn();
            // Kept only once signed in, so a failed sign-in is tried again on the next access.
            context = newContext;
        }

        /// <summary>
        /// Get the context of OData
        /// </summary>
        public static ODataClient.ODataContext Context
        {
            get
            {
                if (null == context)
                {
                    Initialize();
                }
                return context;
            }
        }

        /// <summary>
        /// Update the installation status of the extension in SLD
        /// </summary>
        public static void UpdateStatus(int extensionId, InstallationStatus status)
        {
            try
            {
                ODataClient.ODataQueryService queryService = null;
                ODataClient.ODataObject dataSet = null;

                logger.Info("Getting extension installation from SLD (Extension ID: " + extensionId + ")");
                // The host name is upper-cased on both sides so the match ignores case; e.g. local
                // host pc01 is sent as PC01 and matches a stored Pc01.
                queryService = Context.QueryService("ExtensionInstallations").Filter(
                    string.Format("ExtensionDeployment/Extension/ID eq {0} and toupper(PresentationServer/Machine/Hostname) eq '{1}'",
                    extensionId, HostName));
                dataSet = queryService.Execute();
                // With several matching installations only the first is updated; with none,
                // nothing changes and nothing is logged as an error.
                if (dataSet.Count() > 0)
                {
                    ODataClient.ODataObject obj = dataSet.Get(0);
                    string statusStr = ExtensionStatus.ToString(status);
                    string statusOld = obj.GetProperty("Status").ToString();

                    // Saving only on a change avoids a write when, for example, Installed is
                    // reported twice.
                    if (statusOld != statusStr)
                    {
                        obj.SetProperty("Status", statusStr);
                        logger.Info("Updating status of extension installation to " + statusStr + " (Extension ID: " + extensionId + ")");
                        Context.SaveChanges();
                        logger.Info("Updated");
                    }
                }

            }
            catch (System.Exception ex)
            {
                // Errors are only logged, which is why ExtensionInstaller.Install can call this
                // outside any try.
                logger.Error(ex.ToString());
            }
            
        }

        /// <summary>
        /// Returns the Status text of this machine's first matching installation, or null both when
        /// none exists and when the query fails.
        /// </summary>
        public static string GetStatus(int extensionId)
        {
            try
            {
                ODataClient.ODataQueryService queryService = null;
                ODataClient.ODataObject dataSet = null;

                logger.Info("Getting extension installation from SLD (Extension ID: " + extensionId + ")");
                queryService = Context.QueryService("ExtensionInstallations").Filter(
                    string.Format("ExtensionDeployment/Extension/ID eq {0} and toupper(PresentationServer/Machine/Hostname) eq '{1}'",
                    extensionId, HostName));
                dataSet = queryService.Execute();
                if (dataSet.Count() > 0)
                {
                    ODataClient.ODataObject obj = dataSet.Get(0);
                    logger.Info("Status: " + obj.GetProperty("Status").ToString());
                    return obj.GetProperty("Status").ToString();
                }
                return null;
            }
            catch (System.Exception ex)
            {
                logger.Error(ex.ToString());
                return null;
            }
        }

        public static string HostName
        {
            get
            {
                if (null == hostname)
                {
                    // Cached after the first call; upper-cased to match toupper() in the filters.
                    hostname = System.Net.Dns.GetHostName().ToUpperInvariant();
                }

                return hostname;
            }
        }

        /// <summary>
        /// Returns null when the list call fails; otherwise only lightweight, multiple-version and
        /// unknown-type extensions, and a row that fails to read is logged and left out, so the
        /// list can be shorter than the count retrieved.
        /// </summary>
        public static List<Evbetix.Models.Extension> GetDeployedExtensions()
        {
            ODataClient.ODataObject extensionDataSet = null;
            try
            {
                logger.Info("Getting extension list from SLD");
                extensionDataSet = Context.Call("GetDeployedExtensionList").WithParameter("PresentationServerHostName", HostName).Execute();
                logger.Info(extensionDataSet.Count() + " extensions retrieved from SLD");

            }
            catch (System.Exception ex)
            {
                logger.Error("Failed to get extension list from SLD");
                logger.Error(ex.ToString());
                return null;
            }

            List<Evbetix.Models.Extension> extensions = new List<Evbetix.Models.Extension>();
            int count = extensionDataSet.Count();
            for (int i = 0; i < count; i++)
            {
                try
                {
                    string extTypeStr = extensionDataSet.Get(i).GetProperty("Type").ToString();
                    ExtensionType type = ExtensionTypes.Parse(extTypeStr);
                    if (type != ExtensionType.LightweightAddOn && type != ExtensionType.MultipleVersionAddOn &&
                        type != ExtensionType.Unknown)
                    {
                        continue;
                    }

                    Evbetix.Models.Extension extension = new Evbetix.Models.Extension();
                    extension.ExtensionType = type;
                    extension.ID = extensionDataSet.Get(i).GetProperty("ID").ToInt();
                    extension.Name = extensionDataSet.Get(i).GetProperty("Name").ToString();
                    extension.Vendor = extensionDataSet.Get(i).GetProperty("Vendor").ToString();
                    extension.Version = extensionDataSet.Get(i).GetProperty("Version").ToString();
                    // GetArdFile later reads this Path either as a .zip package or as a folder.
                    extension.Path = extensionDataSet.Get(i).GetProperty("Path").ToString();
                    extensions.Add(extension);
                }
                catch (System.Exception ex) 
                {
                    logger.Error(ex.ToString());
                }
            }

            return extensions;
        }

        public static bool IsUpgradeFailed(string addOnName)
        {
            try
            {
                ODataClient.ODataQueryService queryService = null;
                ODataClient.ODataObject dataSet = null;

                logger.Info("Getting extension installation from SLD (Extension Name: " + addOnName + ")");
                // Doubles single quotes for the OData string literal, e.g. A'B becomes A''B; a
                // null name becomes an empty string.
                string escapedName = (addOnName ?? string.Empty).Replace("'", "''");
                queryService = Context.QueryService("ExtensionInstallations").Filter(
                    string.Format("ExtensionDeployment/Extension/Name eq '{0}' and toupper(PresentationServer/Machine/Hostname) eq '{1}'",
                    escapedName, HostName));
                dataSet = queryService.Execute();
                if (dataSet.Count() > 0)
                {
                    ODataClient.ODataObject obj = dataSet.Get(0);
                    logger.Info("Status: " + obj.GetProperty("Status").ToString());
                    // Only the exact, case-sensitive text UpgradeFailed counts; no match or any
                    // error gives false.
                    return obj.GetProperty("Status").ToString() == "UpgradeFailed";
                }
                return false;
            }
            catch (System.Exception ex)
            {
                logger.Error(ex.ToString());
                return false;
            }
        }
    }
}
