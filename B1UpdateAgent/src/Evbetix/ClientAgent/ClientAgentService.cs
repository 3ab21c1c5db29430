using System.Collections.Generic;
using System.Threading;
using Evbetix.ClientAgent.Model;

namespace Evbetix.ClientAgent
{
    /// <summary>
    /// In a hosting environment, installs the extensions that SLD has deployed to this machine.
    /// </summary>
    static class ClientAgentService
    {
        private static ILog logger = LogManager.Instance.GetLogger();

        /// <summary>
        /// Returns at once; the work runs on a background thread.
        /// </summary>
        public static void Start()
        {
            Thread thread = new Thread(new ThreadStart(Run));
            thread.IsBackground = true;
            thread.Start();
        }

        private static void Run()
        {
            if (!Settings.IsHostingEnvironment())
            {
                logger.Info("Not a hosting environment, no extension is installed.");
                return;
            }

            List<Evbetix.Models.Extension> extensions = OData.GetDeployedExtensions();
            if (extensions == null)
            {
                return;
            }

            string toInstall = ExtensionStatus.ToString(InstallationStatus.ToInstall);
            foreach (Evbetix.Models.Extension extension in extensions)
            {
                if (OData.GetStatus(extension.ID) == toInstall)
                {
                    new LightweightAddOnInstaller().Install(extension);
                }
            }
        }
    }
}
