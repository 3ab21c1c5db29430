/*
 * Tests ArdParser on an .ard text built in memory that holds one of each element. Ard writes the
 * fixed addon, version, property and file elements and varies only the OnDemand, OnPremise and
 * visible attributes. Parse writes that text to a temporary file, runs ArdParser.parse on it and
 * deletes the file. The first test checks every parsed value, including how odd inputs come out.
 * The theory checks how the three attributes map to Mode and Visible.
 */
using System.IO;
using Tool.Model;
using Tool.Parser;
using Xunit;

/// <summary>
/// ArdParser on .ard files holding every kind of element.
/// </summary>
public class ArdParserTests
{
    /// <summary>
    /// An .ard file; an attribute given as null is left out.
    /// </summary>
    public static string Ard(string onDemand, string onPremise, string visible = "FALSE")
    {
        // unesttime is not a number, silentinst and silentugd differ only in case, and the second
        // Version has no To. Shared.dll has an empty Actions element, and the uninstall File has
        // no IsShared. The tests below check how each of these comes out.
        return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
            "<AddOnRegData Type=\"LightAddOn\" SchemaVersion=\"3.0\" MultipleVersion=\"true\"" +
            Attribute("OnDemand", onDemand) + Attribute("OnPremise", onPremise) + ">\n" +
            "  <addon addonname=\"Demo\" addonver=\"1.0\" partnername=\"Acme\" partnernmsp=\"ACME\" addongroup=\"G\"" +
            " contdata=\"mail\" addonexe=\"Demo.exe\" addonsig=\"s0\" instname=\"setup.exe\" instsig=\"s1\"" +
            " instparams=\"/q\" zipnameinst=\"i.zip\" zipsiginst=\"s2\" ugdname=\"up.exe\" ugdsig=\"s3\"" +
            " ugdcmdargs=\"/u\" zipnameugd=\"u.zip\" zipsigugd=\"s4\" uninstname=\"un.exe\" uninstsig=\"s5\"" +
            " uncmdarg=\"/x\" zipnameuninst=\"x.zip\" zipsiguninst=\"s6\" esttime=\"10\" ugdesttime=\"20\"" +
            " unesttime=\"bad\" silentinst=\"Y\" silentugd=\"y\" autoassgn=\"True\" selfupgrd=\"false\"" +
            Attribute("visible", visible) + "/>\n" +
            "  <Version From=\"9.0\" To=\"10.0\"/>\n  <Version From=\"10.1\"/>\n" +
            "  <Repository><Property Name=\"R\" Value=\"1\" Description=\"repo\" Configurable=\"true\">" +
            "<ValidValue Value=\"1\" DisplayValue=\"One\"/><ValidValue Value=\"2\" DisplayValue=\"Two\"/></Property></Repository>\n" +
            "  <Deployment><Property Name=\"D\" Value=\"x\"/></Deployment>\n" +
            "  <Assignment><Property Name=\"A\" Value=\"y\"/></Assignment>\n" +
            "  <Installation>\n" +
            "    <File FileName=\"Demo.dll\" MD5=\"m1\" IsShared=\"false\"><Actions><Register32bit/><Copy/></Actions></File>\n" +
            "    <File FileName=\"Shared.dll\" MD5=\"m2\" IsShared=\"true\"><Actions/></File>\n" +
            "  </Installation>\n" +
            "  <Uninstallation><File FileName=\"Demo.dll\" MD5=\"m1\"><Actions><Unregister32bit/></Actions></File></Uninstallation>\n" +
            "</AddOnRegData>\n";
    }

    private static string Attribute(string name, string value)
    {
        // Example: ("OnDemand", "true") gives OnDemand="true" with a leading space, and null gives
        // "", so the attribute is absent. The value is not escaped.
        return value == null ? "" : " " + name + "=\"" + value + "\"";
    }

    private static Extension Parse(string text)
    {
        // GetTempFileName creates an empty file, which is then overwritten. The finally deletes it
        // even when parse throws.
        string path = Path.GetTempFileName();
        File.WriteAllText(path, text);
        try
        {
            return new ArdParser().parse(path);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void ParsesEveryValueOfTheFile()
    {
        Extension ext = Parse(Ard("true", "false"));

        // Expected and actual values are compared position by position, so both arrays must list
        // the fields in the same order.
        Assert.Equal(new[] { "Demo", "1.0", "Acme", "ACME", "mail", "G", "LightAddOn", "3.0", "Demo.exe", "s0" },
            new[] { ext.Name, ext.Version, ext.Vendor, ext.PartnerNamespace, ext.ContactData, ext.Group, ext.Type,
                ext.SchemaVersion, ext.AddonExecutable, ext.AddonExecutableSignature });
        Assert.Equal(new[] { "setup.exe", "s1", "/q", "i.zip", "s2", "up.exe", "s3", "/u", "u.zip", "s4",
                "un.exe", "s5", "/x", "x.zip", "s6" },
            new[] { ext.Installer, ext.InstallerSignature, ext.InstallerParameters, ext.InstallerParamsFile,
                ext.InstallerParamsFileSignature, ext.Upgrader, ext.UpgraderSignature, ext.UpgraderParameters,
                ext.UpgraderParamsFile, ext.UpgraderParamsFileSignature, ext.Uninstaller, ext.UninstallerSignature,
                ext.UninstallerParameters, ext.UninstallerParamsFile, ext.UninstallerParamsFileSignature });
        // unesttime="bad" is expected to come out as 0.
        Assert.Equal(new[] { 10, 20, 0 }, new[] { ext.InstallEstimatedTime, ext.UpgradeEstimatedTime, ext.UninstallEstimatedTime });
        // silentinst "Y" is expected as true but silentugd "y" as false. SilentUninstall is false
        // with no attribute in the file, autoassgn "True" is true, and MultipleVersion="true" sets
        // MultiVersion.
        Assert.Equal(new[] { true, false, false, true, false, true },
            new[] { ext.SilentInstall, ext.SilentUpgrade, ext.SilentUninstall, ext.AutoAssign, ext.SelfUpgrade, ext.MultiVersion });

        Assert.Equal(2, ext.Validities.Count);
        Assert.Equal("9.0", ext.Validities[0].From);
        Assert.Equal("10.0", ext.Validities[0].To);
        // The second Version element has no To attribute, so To is null.
        Assert.Null(ext.Validities[1].To);

        Property repository = Assert.Single(ext.RepositoryProperties);
        Assert.Equal(new[] { "R", "1", "repo" }, new[] { repository.Name, repository.Value, repository.Description });
        Assert.True(repository.Configurable);
        // ValidValues maps each ValidValue's Value to its DisplayValue.
        Assert.Equal("Two", repository.ValidValues["2"]);
        Assert.Equal(2, repository.ValidValues.Count);
        Assert.Equal("D", Assert.Single(ext.DeploymentProperties).Name);
        // The Deployment property has no Configurable attribute, and this gives false.
        Assert.False(ext.DeploymentProperties[0].Configurable);
        Assert.Equal("A", Assert.Single(ext.AssignmentProperties).Name);

        Assert.Equal(2, ext.InstallationFiles.Count);
        Assert.Equal("Demo.dll", ext.InstallationFiles[0].FileName);
        Assert.Equal("m1", ext.InstallationFiles[0].MD5);
        Assert.False(ext.InstallationFiles[0].IsShared);
        Assert.Equal(new[] { "Register32bit", "Copy" }, ext.InstallationFiles[0].Actions);
        Assert.True(ext.InstallationFiles[1].IsShared);
        // An empty Actions element gives an empty list, not null.
        Assert.Empty(ext.InstallationFiles[1].Actions);
        Assert.Equal(new[] { "Unregister32bit" }, Assert.Single(ext.UninstallationFiles).Actions);
    }

    /// <summary>
    /// Rows: OnDemand only gives OnDemand, OnPremise only gives OnPremise, both true (one written
    /// "True") gives OnDemandPremise, and neither attribute also gives OnDemandPremise. For
    /// visibility, "FALSE" hides the add-on, while a missing attribute or "yes" leaves it visible.
    /// </summary>
    [Theory]
    [InlineData("true", "false", "FALSE", Mode.OnDemand, false)]
    [InlineData("false", "true", null, Mode.OnPremise, true)]
    [InlineData("True", "true", "yes", Mode.OnDemandPremise, true)]
    [InlineData(null, null, null, Mode.OnDemandPremise, true)]
    public void ModeAndVisibilityFollowTheirRules(string onDemand, string onPremise, string visible, Mode mode, bool isVisible)
    {
        Extension ext = Parse(Ard(onDemand, onPremise, visible));

        Assert.Equal(mode, ext.Mode);
        Assert.Equal(isVisible, ext.Visible);
    }
}
