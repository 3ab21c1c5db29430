using System.Collections.Generic;
using System.Xml.Serialization;

namespace Evbetix.ClientAgent.Model
{
    /// <summary>
    /// The add-ons installed on this machine, as the registration file holds them.
    /// </summary>
    public class InstalledAddOnCollection
    {
        private List<InstalledAddOn> addOns;
        private XmlSerializerNamespaces namespaces;

        /// <summary>
        /// The installed add-ons
        /// </summary>
        public List<InstalledAddOn> AddOns
        {
            get { return addOns; }
            set { addOns = value; }
        }

        /// <summary>
        /// The namespace declarations written with the collection
        /// </summary>
        [XmlNamespaceDeclarations]
        public XmlSerializerNamespaces Namespaces
        {
            get { return namespaces; }
            set { namespaces = value; }
        }
    }
}
