/*
 * Maps the extension type strings used by the client agent to ExtensionType values.
 */
using System;

namespace Evbetix.ClientAgent
{
	/// <summary>
	/// Extension type constant literals.
	/// </summary>
    internal class ExtensionTypes
    {
        public const string Lightweight         = "LightAddOn";
        public const string Compatible          = "AddOn";
        public const string MultipleVersion     = "LightAddOnMV";
        public const string EVBETIXScript           = "EVBETIXScript";

		/// <summary>
		/// Convert an extension type string to object.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
        public static ExtensionType Parse(string value)
        {
            // Matching is exact and case-sensitive. Null or an empty string gives Unknown, while
            // any other unlisted string, such as "addon", throws ArgumentOutOfRangeException
            // rather than returning Unknown.
            switch (value)
            {
                case Lightweight:
                    return ExtensionType.LightweightAddOn;
                case MultipleVersion:
                    return ExtensionType.MultipleVersionAddOn;
                case Compatible:
                    return ExtensionType.TraditionalAddOn;
                case EVBETIXScript:
                    return ExtensionType.EVBETIXScript;
                case null:
                case "":
                    return ExtensionType.Unknown;
                default:
                    throw new ArgumentOutOfRangeException("value");
            }
        }
    }
}
