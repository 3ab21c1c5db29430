using System.IO;
using System.Net;
using System.Xml.Serialization;
using Evbetix.ClientAgent.Model;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// The hosting install that the agent runs at start against the SLD stand-in.
/// </summary>
[Collection("Agent")]
public class HostingTests
{
    private readonly AgentFixture m_fixture;

    public HostingTests(AgentFixture fixture)
    {
        m_fixture = fixture;
    }

    /// <summary>
    /// Rows for this machine: one to install, one whose zip has no .ard file, one already installed.
    /// </summary>
    public static string WriteData(AgentFixture fixture)
    {
        string package = Path.Combine(fixture.Root, "package");
        Directory.CreateDirectory(package);
        File.WriteAllText(Path.Combine(package, "Demo.ard"), ArdParserTests.Ard("true", "false"));
        File.WriteAllText(Path.Combine(package, "Demo.dll"), "demo");
        File.WriteAllText(Path.Combine(package, "Shared.dll"), "shared");
        string good = Zip(fixture, package, "good.zip");
        File.Delete(Path.Combine(package, "Demo.ard"));
        string broken = Zip(fixture, package, "broken.zip");

        JArray rows = new JArray(Row(1, "ToInstall", 7, "Demo", good), Row(2, "ToInstall", 8, "Broken", broken),
            Row(3, "Installed", 9, "Other", good));
        string data = Path.Combine(fixture.Root, "data.json");
        File.WriteAllText(data, new JObject(new JProperty("ExtensionInstallations", rows)).ToString());
        return data;
    }

    private static string Zip(AgentFixture fixture, string folder, string name)
    {
        string path = Path.Combine(fixture.Root, name);
        using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
        {
            zip.AddDirectory(folder);
            zip.Save(path);
        }
        return path;
    }

    private static JObject Row(int id, string status, int extensionId, string name, string path)
    {
        return JObject.FromObject(new
        {
            ID = id,
            Status = status,
            ExtensionDeployment = new { Extension = new { ID = extensionId, Name = name, Vendor = "Acme", Version = "1.0", Path = path, Type = "LightAddOn" } },
            PresentationServer = new { Machine = new { Hostname = Dns.GetHostName() } }
        });
    }

    [Fact]
    public void InstallsDeployedExtensionsAndReportsTheirStatus()
    {
        Assert.Equal(new[] { "ExtensionInstallations(1) Status=Installing", "ExtensionInstallations(1) Status=Installed" },
            m_fixture.SldOutput.FindAll(line => line.StartsWith("ExtensionInstallations(1)")));
        Assert.Equal(new[] { "ExtensionInstallations(2) Status=Installing", "ExtensionInstallations(2) Status=InstallationFailed" },
            m_fixture.SldOutput.FindAll(line => line.StartsWith("ExtensionInstallations(2)")));
        Assert.DoesNotContain(m_fixture.SldOutput, line => line.StartsWith("ExtensionInstallations(3)"));

        string addOns = Path.Combine(m_fixture.ClientFolder, "AddOns", "ACME");
        Assert.Equal("demo", File.ReadAllText(Path.Combine(addOns, "Demo", "Demo.dll")));
        Assert.True(File.Exists(Path.Combine(addOns, "Demo", "Demo.ard")));
        Assert.Equal("shared", File.ReadAllText(Path.Combine(addOns, "Common", "Shared.dll")));
        Assert.False(Directory.Exists(Path.Combine(addOns, "Broken")));

        InstalledAddOnCollection registered;
        using (StreamReader reader = new StreamReader(Path.Combine(m_fixture.ClientFolder, "AddOnsLocalRegistration.evbetix")))
        {
            registered = (InstalledAddOnCollection)new XmlSerializer(typeof(InstalledAddOnCollection)).Deserialize(reader);
        }
        InstalledAddOn addOn = Assert.Single(registered.AddOns);
        Assert.Equal(7, addOn.Common.ID);
        Assert.Equal("Demo", addOn.Name);
        Assert.Equal("ACME", addOn.Namespace);
        Assert.Equal("Demo.exe", addOn.ExecutableFile);
        Assert.Equal(Path.Combine(addOns, "Demo"), addOn.Path);
    }
}
