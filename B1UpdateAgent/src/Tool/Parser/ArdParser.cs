/*
 * Reads an ard XML file in one forward pass and builds a Tool.Model.Extension from it. Each start
 * element is dispatched by local name. AddOnRegData and addon fill scalar fields from attributes,
 * Version adds a validity range, and the section elements Repository, Deployment, Assignment,
 * Installation and Uninstallation choose which list later Property and File elements join. The
 * last Property and File read are remembered, so ValidValue and Actions attach to the element
 * before them. Results collect in fields and go to the Extension constructor, so a second parse on
 * the same instance adds to the lists from the first.
 */
using System.Collections.Generic;
using System.Xml;
using Tool.Model;

namespace Tool.Parser
{
    /// <summary>
    /// A parser for ARD file.
    /// </summary>
    public class ArdParser
    {
        /// <summary>
        /// Kept when the OnDemand and OnPremise flags are both true or both not true.
        /// </summary>
        private Mode mode = Mode.OnDemandPremise;
        private string name;
        private string version;
        private string vendor;
        private string partnerNamespace;
        private string group;
        private string contactData;
        private string type;
        private string schemaVersion;
        private string addonExecutable;
        private string addonExecutableSignature;
        private string installer;
        private string installerSignature;
        private string installerParameters;
        private string installerParamsFile;
        private string installerParamsFileSignature;
        private string upgrader;
        private string upgraderSignature;
        private string upgraderParameters;
        private string upgraderParamsFile;
        private string upgraderParamsFileSignature;
        private string uninstaller;
        private string uninstallerSignature;
        private string uninstallerParameters;
        private string uninstallerParamsFile;
        private string uninstallerParamsFileSignature;
        private bool silentInstall;
        private bool silentUpgrade;
        private bool silentUninstall;
        private int installEstimatedTime;
        private int upgradeEstimatedTime;
        private int uninstallEstimatedTime;
        private bool autoAssign;
        private bool visible;
        private bool selfUpgrade;
        private bool multiVersion;
        private List<Validity> validities = new List<Validity>();
        private List<Property> repositoryProperties = new List<Property>();
        private List<Property> deploymentProperties = new List<Property>();
        private List<Property> assignmentProperties = new List<Property>();
        private List<FileInfo> installationFiles = new List<FileInfo>();
        private List<FileInfo> uninstallationFiles = new List<FileInfo>();

        /// <summary>
        /// Opens the file by path; XML and I/O errors from the reader propagate to the caller.
        /// </summary>
        public Extension parse(string ardFilePath)
        {
            using (XmlTextReader reader = new XmlTextReader(ardFilePath))
            {
                // With no resolver, the reader does not fetch external DTDs or entities that the
                // file references.
                reader.XmlResolver = null;

                // Both stay null until a section element is seen; a Property or File before any
                // section makes Add throw NullReferenceException, which GetExtensionModel catches
                // and logs.
                List<Property> properties = null;
                List<FileInfo> fileInfos = null;

                Property property = null;
                FileInfo fileInfo = null;

                while (reader.Read())
                {
                    XmlNodeType nType = reader.NodeType;
                    if (nType == XmlNodeType.Element)
                    {
                        string element = reader.LocalName;
                        var nvMap = getAttributes(reader);
                        // Element names not listed here are skipped, after their attributes have
                        // already been read.
                        switch (element)
                        {
                            case "AddOnRegData":
                                handleAddOnRegData(nvMap);
                                break;
                            case "addon":
                                handleAddon(nvMap);
                                break;
                            case "Version":
                                handleVersion(nvMap);
                                break;
                            case "Property":
                                // Remembered for the ValidValue elements that follow; a ValidValue
                                // before any Property throws NullReferenceException.
                                property = handleProperty(nvMap, properties);
                                break;
                            case "ValidValue":
                                handleValidValue(nvMap, property);
                                break;
                            case "Repository":
                                // Sections only switch the target list and their end tags are not
                                // tracked, so a Property after </Repository> still joins the
                                // repository list until another section starts.
                                properties = repositoryProperties;
                                break;
                            case "Deployment":
                                properties = deploymentProperties;
                                break;
                            case "Assignment":
                                properties = assignmentProperties;
                                break;
                            case "Installation":
                                fileInfos = installationFiles;
                                break;
                            case "Uninstallation":
                                fileInfos = uninstallationFiles;
                                break;
                            case "File":
                                fileInfo = handleFile(nvMap, fileInfos);
                                break;
                            case "Actions":
                                // handleActions consumes the reader up to </Actions>, so nested
                                // action elements never reach this switch.
                                handleActions(reader, fileInfo);
                                break;
                        }
                    }
                }

                Extension ext = new Extension(name, version, vendor, partnerNamespace, contactData, group,
                    type, schemaVersion, mode, addonExecutable, addonExecutableSignature,
                    installer, installerSignature, installerParameters, installerParamsFile, installerParamsFileSignature,
                    upgrader, upgraderSignature, upgraderParameters, upgraderParamsFile, upgraderParamsFileSignature,
                    uninstaller, uninstallerSignature, uninstallerParameters, uninstallerParamsFile, uninstallerParamsFileSignature,
                    silentInstall, silentUpgrade, silentUninstall,
                    installEstimatedTime, upgradeEstimatedTime, uninstallEstimatedTime,
                    autoAssign, visible, selfUpgrade, multiVersion,
                    validities, repositoryProperties, deploymentProperties,
                    assignmentProperties, installationFiles, uninstallationFiles);
                return ext;
            }
        }

        private void handleAddOnRegData(Dictionary<string, string> nvMap)
        {
            // A missing attribute leaves the field null, because TryGetValue sets its out value to
            // the default.
            nvMap.TryGetValue("Type", out type);
            nvMap.TryGetValue("SchemaVersion", out schemaVersion);
            // bool.TryParse accepts only true or false, in any case, so values such as Y or 1 give
            // false.
            multiVersion = boolValue(getValueFromMap(nvMap, "MultipleVersion"));
            string onDemand = getValueFromMap(nvMap, "OnDemand");
            string onPremise = getValueFromMap(nvMap, "OnPremise");
            // E.g. OnDemand=true with OnPremise missing gives OnDemand; both true keeps
            // OnDemandPremise.
            if (boolValue(onDemand))
            {
                if (!boolValue(onPremise))
                {
                    mode = Mode.OnDemand;
                }
            }
            else
            {
                if (boolValue(onPremise))
                {
                    mode = Mode.OnPremise;
                }
            }
        }

        private void handleAddon(Dictionary<string, string> nvMap)
        {
            nvMap.TryGetValue("addonname", out name);
            nvMap.TryGetValue("addonver", out version);
            nvMap.TryGetValue("partnername", out vendor);
            // The partner namespace becomes extension.Namespace and thus a folder level under
            // AddOns.
            nvMap.TryGetValue("partnernmsp", out partnerNamespace);
            nvMap.TryGetValue("addongroup", out group);
            nvMap.TryGetValue("contdata", out contactData);
            nvMap.TryGetValue("addonexe", out addonExecutable);
            nvMap.TryGetValue("addonsig", out addonExecutableSignature);
            nvMap.TryGetValue("instname", out installer);
            nvMap.TryGetValue("instsig", out installerSignature);
            nvMap.TryGetValue("instparams", out installerParameters);
            nvMap.TryGetValue("zipnameinst", out installerParamsFile);
            nvMap.TryGetValue("zipsiginst", out installerParamsFileSignature);
            nvMap.TryGetValue("ugdname", out upgrader);
            nvMap.TryGetValue("ugdsig", out upgraderSignature);
            nvMap.TryGetValue("ugdcmdargs", out upgraderParameters);
            nvMap.TryGetValue("zipnameugd", out upgraderParamsFile);
            nvMap.TryGetValue("zipsigugd", out upgraderParamsFileSignature);
            nvMap.TryGetValue("uninstname", out uninstaller);
            nvMap.TryGetValue("uninstsig", out uninstallerSignature);
            nvMap.TryGetValue("uncmdarg", out uninstallerParameters);
            nvMap.TryGetValue("zipnameuninst", out uninstallerParamsFile);
            nvMap.TryGetValue("zipsiguninst", out uninstallerParamsFileSignature);
            nvMap.TryGetValue("addonname", out name);
            // Missing or non-numeric times parse to 0.
            int.TryParse(getValueFromMap(nvMap, "esttime"), out installEstimatedTime);
            int.TryParse(getValueFromMap(nvMap, "ugdesttime"), out upgradeEstimatedTime);
            int.TryParse(getValueFromMap(nvMap, "unesttime"), out uninstallEstimatedTime);
            // The silent flags need exactly Y; y or true count as false.
            silentInstall = "Y".Equals(getValueFromMap(nvMap, "silentinst"));
            silentUpgrade = "Y".Equals(getValueFromMap(nvMap, "silentugd"));
            silentUninstall = "Y".Equals(getValueFromMap(nvMap, "silentuninst"));
            autoAssign = boolValue(getValueFromMap(nvMap, "autoassgn"));
            selfUpgrade = boolValue(getValueFromMap(nvMap, "selfupgrd"));
            // Visible defaults to true: only false, in any case, hides the add-on, and a missing
            // attribute counts as visible.
            visible = !"false".Equals(getValueFromMap(nvMap, "visible"), System.StringComparison.OrdinalIgnoreCase);
        }

        private void handleVersion(Dictionary<string, string> nvMap)
        {
            string fromStr = getValueFromMap(nvMap, "From");
            string toStr = getValueFromMap(nvMap, "To");
            // From and To are kept as strings and may be null.
            Validity validity = new Validity(fromStr, toStr);
            validities.Add(validity);
        }

        private Property handleProperty(Dictionary<string, string> nvMap, List<Property> properties)
        {
            // Adds to whichever section list is current and returns the new property so that
            // ValidValue elements can join it.
            string nameStr = getValueFromMap(nvMap, "Name");
            string valueStr = getValueFromMap(nvMap, "Value");
            string descriptionStr = getValueFromMap(nvMap, "Description");
            bool configurable = boolValue(getValueFromMap(nvMap, "Configurable"));
            Property property = new Property(nameStr, valueStr, descriptionStr, configurable);
            properties.Add(property);
            return property;
        }

        private void handleValidValue(Dictionary<string, string> nvMap, Property property)
        {
            string value = getValueFromMap(nvMap, "Value");
            string displayValue = getValueFromMap(nvMap, "DisplayValue");
            property.ValidValues.Add(value, displayValue);
        }

        private FileInfo handleFile(Dictionary<string, string> nvMap, List<FileInfo> fileInfos)
        {
            string fileName = getValueFromMap(nvMap, "FileName");
            string md5 = getValueFromMap(nvMap, "MD5");
            // IsShared decides in LightweightAddOnInstaller whether the file also goes to the
            // Common folder.
            bool shared = boolValue(getValueFromMap(nvMap, "IsShared"));
            FileInfo fileInfo = new FileInfo(fileName, md5, shared);
            fileInfos.Add(fileInfo);
            return fileInfo;
        }

        /// <summary>
        /// Collects the name of every element nested under Actions, e.g. Register32bit, until the
        /// matching end tag. The outer loop then resumes after it. An empty Actions element has none.
        /// </summary>
        private void handleActions(XmlTextReader reader, FileInfo fileInfo)
        {
            // A self-closed <Actions/> has no end tag, so reading on would consume elements past
            // it up to some later </Actions>.
            if (reader.IsEmptyElement)
            {
                return;
            }
            while (reader.Read())
            {
                XmlNodeType type = reader.NodeType;
                if (type == XmlNodeType.Element)
                {
                    // Every nested start element counts, at any depth.
                    fileInfo.Actions.Add(reader.LocalName);
                }
                else if (type == XmlNodeType.EndElement && "Actions".Equals(reader.LocalName))
                {
                    return;
                }
            }
        }

        private Dictionary<string, string> getAttributes(XmlTextReader reader)
        {
            // Keys are attribute names as written, prefix included, and are compared
            // case-sensitively, e.g. addonName does not match addonname.
            Dictionary<string, string> nvMap = new Dictionary<string, string>();
            if (reader.HasAttributes)
            {
                for (int i = 0; i < reader.AttributeCount; i++)
                {
                    reader.MoveToAttribute(i);
                    nvMap.Add(reader.Name, reader.Value);
                }
                // Back on the element, IsEmptyElement in handleActions reports on the element
                // itself; on an attribute it is false.
                reader.MoveToElement();
            }
            return nvMap;
        }

        private int integerValue(string valString)
        {
            int val = 0;
            int.TryParse(valString, out val);
            return val;
        }

        /// <summary>
        /// Anything bool.TryParse rejects, null included, yields false.
        /// </summary>
        private bool boolValue(string valString)
        {
            bool val = false;
            bool.TryParse(valString, out val);
            return val;
        }

        /// <summary>
        /// Returns null for a missing key, which the bool, int and Y checks above treat as false or
        /// 0.
        /// </summary>
        private string getValueFromMap(Dictionary<string, string> nvMap, string key)
        {
            if (!nvMap.ContainsKey(key))
            {
                return null;
            }
            return nvMap[key];
        }
    }
}
