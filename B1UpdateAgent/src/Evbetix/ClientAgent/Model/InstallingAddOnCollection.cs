using System.Collections.Generic;
using System.Xml.Serialization;

namespace Evbetix.ClientAgent.Model
{
    /// <summary>
    /// The add-ons waiting to be installed, as the install file holds them.
    /// </summary>
    public class InstallingAddOnCollection
    {
        private List<InstallingAddOn> addOns;
        private XmlSerializerNamespaces namespaces;

        /// <summary>
        /// The add-ons waiting to be installed
        /// </summary>
        public List<InstallingAddOn> AddOns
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
