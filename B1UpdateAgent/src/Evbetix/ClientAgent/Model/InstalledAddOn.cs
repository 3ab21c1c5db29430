namespace Evbetix.ClientAgent.Model
{
    /// <summary>
    /// One installed add-on.
    /// </summary>
    public class InstalledAddOn
    {
        private CommonData common;
        private string name;
        private string version;
        private string executableFile;
        private string @namespace;
        private string path;

        /// <summary>
        /// Data that every registered add-on has
        /// </summary>
        public CommonData Common
        {
            get { return common; }
            set { common = value; }
        }

        /// <summary>
        /// Name of the add-on
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Version of the add-on
        /// </summary>
        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        /// <summary>
        /// File name of the add-on's executable
        /// </summary>
        public string ExecutableFile
        {
            get { return executableFile; }
            set { executableFile = value; }
        }

        /// <summary>
        /// Namespace of the add-on's partner
        /// </summary>
        public string Namespace
        {
            get { return @namespace; }
            set { @namespace = value; }
        }

        /// <summary>
        /// Folder the add-on is installed in
        /// </summary>
        public string Path
        {
            get { return path; }
            set { path = value; }
        }
    }
}
