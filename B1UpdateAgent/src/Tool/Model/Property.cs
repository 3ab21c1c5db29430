using System.Collections.Generic;

namespace Tool.Model
{
    /// <summary>
    /// A property of an add-on, with the values it may take.
    /// </summary>
    public class Property
    {
        private string name;
        private string value;
        private string description;
        private bool configurable;
        private Dictionary<string, string> validValues = new Dictionary<string, string>();

        public Property(string name, string value, string description, bool configurable)
        {
            this.name = name;
            this.value = value;
            this.description = description;
            this.configurable = configurable;
        }

        /// <summary>
        /// Name of the property
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Value of the property
        /// </summary>
        public string Value
        {
            get { return value; }
        }

        /// <summary>
        /// Description of the property
        /// </summary>
        public string Description
        {
            get { return description; }
        }

        /// <summary>
        /// Whether the value may be changed
        /// </summary>
        public bool Configurable
        {
            get { return configurable; }
        }

        /// <summary>
        /// The values the property may take, each with the text shown for it
        /// </summary>
        public Dictionary<string, string> ValidValues
        {
            get { return validValues; }
        }
    }
}
