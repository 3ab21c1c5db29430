using System.Collections.Generic;

namespace Tool.Model
{
    /// <summary>
    /// A file of an add-on's installation or uninstallation, with the actions done on it.
    /// </summary>
    public class FileInfo
    {
        private string fileName;
        private string md5;
        private bool shared;
        private List<string> actions = new List<string>();

        public FileInfo(string fileName, string md5, bool shared)
        {
            this.fileName = fileName;
            this.md5 = md5;
            this.shared = shared;
        }

        /// <summary>
        /// Name of the file in the add-on's folder
        /// </summary>
        public string FileName
        {
            get { return fileName; }
        }

        /// <summary>
        /// MD5 of the file
        /// </summary>
        public string MD5
        {
            get { return md5; }
        }

        /// <summary>
        /// Whether the file also goes to the Common folder
        /// </summary>
        public bool IsShared
        {
            get { return shared; }
        }

        /// <summary>
        /// Names of the actions done on the file, such as Register32bit
        /// </summary>
        public List<string> Actions
        {
            get { return actions; }
        }
    }
}
