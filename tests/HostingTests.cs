/*
 * Builds the deployment data for the start-up install and checks what that install left behind.
 * WriteData zips one package folder three times, editing it in between, so each zip holds a
 * different state of the same files. It then writes five installation rows for this host into a
 * JSON file and returns that file's path. The first test reads what the shared AgentFixture
 * recorded after the agent started: the status lines sent for each row, the files under the
 * client's AddOns folder and the registration file. The second test calls the service directly
 * through the OData client to see how an error answer surfaces.
 */
using System.IO;
using System.Net;
using System.Reflection;
using System.Reflection.Emit;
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
    /// Rows for this machine: one to install, a second sharing its registered file, an untyped one
    /// and one whose zip has no .ard file, one already installed.
    /// </summary>
    public static string WriteData(AgentFixture fixture)
    {
        // The order of steps matters: good.zip gets the plain .ard, shared.zip gets the .ard with
        // a Register32bit action, and broken.zip gets no .ard at all.
        string package = Path.Combine(fixture.Root, "package");
        Directory.CreateDirectory(package);
        File.WriteAllText(Path.Combine(package, "Demo.ard"), ArdParserTests.Ard("true", "false"));
        File.WriteAllText(Path.Combine(package, "Demo.dll"), "demo");
        // Shared.dll is written into the package before any zip is made, so all three zips carry
        // it.
        SharedDll(package, "1.0.0.0 (build 7)");
        string good = Zip(fixture, package, "good.zip");
        // The .ard is rewritten only after good.zip is saved, so the added Register32bit action
        // reaches shared.zip but not good.zip.
        File.WriteAllText(Path.Combine(package, "Demo.ard"),
            ArdParserTests.Ard("true", "false").Replace("<Actions/>", "<Actions><Register32bit/></Actions>"));
        string shared = Zip(fixture, package, "shared.zip");
        // With the .ard deleted, broken.zip holds only Demo.dll and Shared.dll.
        File.Delete(Path.Combine(package, "Demo.ard"));
        string broken = Zip(fixture, package, "broken.zip");

        // Row 1 uses good.zip, row 4 uses shared.zip, rows 2 and 5 use broken.zip (row 5 also has
        // an empty type), and row 3 is already Installed. The test expects rows 1 and 4 to end
        // Installed, rows 2 and 5 to end InstallationFailed, and row 3 to get no updates.
        JArray rows = new JArray(Row(1, "ToInstall", 7, "Demo", good), Row(4, "ToInstall", 10, "Second", shared),
            Row(5, "ToInstall", 11, "Untyped", broken, ""), Row(2, "ToInstall", 8, "Broken", broken),
            Row(3, "Installed", 9, "Other", good));
        string data = Path.Combine(fixture.Root, "data.json");
        // The rows sit under an ExtensionInstallations property of one JSON object.
        File.WriteAllText(data, new JObject(new JProperty("ExtensionInstallations", rows)).ToString());
        return data;
    }

    private static string Zip(AgentFixture fixture, string folder, string name)
    {
        string path = Path.Combine(fixture.Root, name);
        // The folder's contents are captured when the zip is saved, so later edits to the folder
        // don't change this zip.
        using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
        {
            zip.AddDirectory(folder);
            zip.Save(path);
        }
        return path;
    }

    /// <summary>
    /// An assembly whose file version resource holds the given text.
    /// </summary>
    private static void SharedDll(string folder, string fileVersion)
    {
        // Save access with a directory lets the dynamic assembly be written to disk in the package
        // folder.
        AssemblyBuilder assembly = System.AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Shared"),
            AssemblyBuilderAccess.Save, folder);
        // The file version text is set as an assembly attribute so that DefineVersionInfoResource
        // can build the file's version resource from it.
        assembly.SetCustomAttribute(new CustomAttributeBuilder(
            typeof(AssemblyFileVersionAttribute).GetConstructor(new[] { typeof(string) }), new object[] { fileVersion }));
        assembly.DefineVersionInfoResource();
        // The module's file name matches the name given to Save, so the manifest and the module
        // end up in the single file Shared.dll.
        assembly.DefineDynamicModule("Shared", "Shared.dll");
        assembly.Save("Shared.dll");
    }

    private static JObject Row(int id, string status, int extensionId, string name, string path, string type = "LightAddOn")
    {
        // Each row names this machine through Dns.GetHostName, so the rows belong to the host
        // running the tests. The type defaults to LightAddOn unless the caller passes another
        // value.
        return JObject.FromObject(new
        {
            ID = id,
            Status = status,
            ExtensionDeployment = new { Extension = new { ID = extensionId, Name = name, Vendor = "Acme", Version = "1.0", Path = path, Type = type } },
            PresentationServer = new { Machine = new { Hostname = Dns.GetHostName() } }
        });
    }

    [Fact]
    public void InstallsDeployedExtensionsAndReportsTheirStatus()
    {
        // Each row's lines are picked out by their prefix and compared as a full sequence, so an
        // extra or reordered status update fails the test.
        Assert.Equal(new[] { "ExtensionInstallations(1) Status=Installing", "ExtensionInstallations(1) Status=Installed" },
            m_fixture.SldOutput.FindAll(line => line.StartsWith("ExtensionInstallations(1)")));
        Assert.Equal(new[] { "ExtensionInstallations(2) Status=Installing", "ExtensionInstallations(2) Status=InstallationFailed" },
            m_fixture.SldOutput.FindAll(line => line.StartsWith("ExtensionInstallations(2)")));
        // The shared file is already in Common with a version that goes on with build text.
        Assert.Equal(new[] { "ExtensionInstallations(4) Status=Installing", "ExtensionInstallations(4) Status=Installed" },
            m_fixture.SldOutput.FindAll(line => line.StartsWith("ExtensionInstallations(4)")));
        Assert.Equal(new[] { "ExtensionInstallations(5) Status=Installing", "ExtensionInstallations(5) Status=InstallationFailed" },
            m_fixture.SldOutput.FindAll(line => line.StartsWith("ExtensionInstallations(5)")));
        // Row 3 is already Installed, so no status update is expected for it.
        Assert.DoesNotContain(m_fixture.SldOutput, line => line.StartsWith("ExtensionInstallations(3)"));

        // The test expects files under AddOns, then the vendor in upper case ("Acme" becomes
        // "ACME"), then the extension name.
        string addOns = Path.Combine(m_fixture.ClientFolder, "AddOns", "ACME");
        Assert.Equal("demo", File.ReadAllText(Path.Combine(addOns, "Demo", "Demo.dll")));
        Assert.True(File.Exists(Path.Combine(addOns, "Demo", "Demo.ard")));
        // A byte-for-byte match with the package's Shared.dll shows that Common holds that shared
        // file.
        Assert.Equal(File.ReadAllBytes(Path.Combine(m_fixture.Root, "package", "Shared.dll")),
            File.ReadAllBytes(Path.Combine(addOns, "Common", "Shared.dll")));
        Assert.False(Directory.Exists(Path.Combine(addOns, "Broken")));
        Assert.DoesNotContain(".zip", m_fixture.OpenFilesAfterStart);

        InstalledAddOnCollection registered;
        using (StreamReader reader = new StreamReader(Path.Combine(m_fixture.ClientFolder, "AddOnsLocalRegistration.evbetix")))
        {
            registered = (InstalledAddOnCollection)new XmlSerializer(typeof(InstalledAddOnCollection)).Deserialize(reader);
        }
        // Only the two rows that installed are registered, in the order Demo then Second.
        Assert.Equal(new[] { "Demo", "Second" }, registered.AddOns.ConvertAll(added => added.Name));
        InstalledAddOn addOn = registered.AddOns[0];
        // Common.ID holds the extension id 7 from row 1, not the installation id 1.
        Assert.Equal(7, addOn.Common.ID);
        Assert.Equal("Demo", addOn.Name);
        Assert.Equal("ACME", addOn.Namespace);
        Assert.Equal("Demo.exe", addOn.ExecutableFile);
        Assert.Equal(Path.Combine(addOns, "Demo"), addOn.Path);
    }

    [Fact]
    public void AServiceErrorCarriesTheServersText()
    {
        // Initialize runs before any query on the context.
        using (ODataClient.ODataContext context = new ODataClient.ODataContext(m_fixture.SldService, "2.5"))
        {
            context.Initialize();
            // The service answers this filter with status 400 and the text "unsupported filter".
            // The exception carries that text as its message and the status in httpStatus.
            ODataClient.ODataException error = Assert.Throws<ODataClient.ODataException>(
                () => context.QueryService("ExtensionInstallations").Filter("ID ne 1").Execute());
            Assert.Equal("unsupported filter", error.Message);
            Assert.Equal(400, error.httpStatus);
        }
    }
}
