/*
 * Holds the descriptive data of one extension as plain settable properties, which include its
 * folder, its vendor namespace, its executable and its type. LoadDataFromRegistrationFile fills in
 * the namespace and executable by parsing the first .ard file in the folder with ArdParser from
 * the Tool library. SetType turns a type string into an ExtensionType through
 * ExtensionTypes.Parse.
 */
using System.IO;
using Evbetix.ClientAgent;
using Tool.Model;
using Tool.Parser;

namespace Evbetix.Models
{
    internal class Extension
    {
        private int id;

        /// <summary>
        /// ID of extension
        /// </summary>
        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        private string name;


        /// <summary>
        /// Name of the extension
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string vendor;


        /// <summary>
        /// Vendor of the extension
        /// </summary>
        public string Vendor
        {
            get { return vendor; }
            set { vendor = value; }
        }
        private string version;


        /// <summary>
        /// Version of the extension
        /// </summary>
        public string Version
        {
            get { return version; }
            set { version = value; }
        }
        private string path;
        
        /// <summary>
        /// File path of the extension's extracted folder
        /// </summary>
        public string Path
        {
            get { return path; }
            set { path = value; }
        }
        private string @namespace;


        /// <summary>
        /// Associated vendor namespace
        /// </summary>
        public string Namespace
        {
            get { return @namespace; }
            set { @namespace = value; }
        }
        private string executableFile;


        /// <summary>
        /// Path of this extension's executable to be run
        /// </summary>
        public string ExecutableFile
        {
            get { return executableFile; }
            set { executableFile = value; }
        }
        private ExtensionType extensionType;

        public ExtensionType ExtensionType
        {
            get { return extensionType; }
            set { extensionType = value; }
        }

        /// <summary>
        /// The string is not checked here; the result, and any handling of bad input, comes from
        /// ExtensionTypes.Parse.
        /// </summary>
        public void SetType(string type)
        {
            extensionType = ExtensionTypes.Parse(type);
        }

        /// <summary>
        /// Returns true only when Path is an existing folder that holds at least one .ard file that
        /// parses. A parser exception is logged and turned into false instead of being passed on.
        /// </summary>
        public bool LoadDataFromRegistrationFile()
        {
            if (this.Path == null || !Directory.Exists(this.Path))
            {
                return false;
            }
            // Only the top level of the folder is searched. If there are several .ard files, only
            // the first is used, and GetFiles does not guarantee any particular order.
            var files = Directory.GetFiles(this.Path, "*.ard");
            if (files.Length > 0)
            {
                try
                {
                    var parser = new ArdParser();
                    Tool.Model.Extension ext = parser.parse(files[0]);
                    // Only Namespace and ExecutableFile are taken from the parsed file; ID, Name,
                    // Vendor and Version keep their current values.
                    this.Namespace = ext.PartnerNamespace;
                    this.ExecutableFile = ext.AddonExecutable;
                    return true;
                }
                catch (System.Exception e)
                {
                    LogManager.Instance.GetLogger().Error(e.ToString());
                }
            }
            return false;
        }
    }
}
