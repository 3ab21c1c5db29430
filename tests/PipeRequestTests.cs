/*
 * Sends requests over the agent's named pipe the way the client does, then checks the result codes
 * and what each operation did on disk. Requests that run or copy a script carry the client's
 * process id and a code from AgentFixture.Code, built from that id and the script's folder in the
 * form given by AgentFixture.Win. The tests break the code, the id or the path to see a request
 * refused. Long operations first answer with a request id and are then polled through
 * WaitForResult. The scripts write marker files, so the test can read back whether a script ran,
 * with which arguments and in which folder.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// The client's requests on the pipe, answered by the started agent.
/// </summary>
[Collection("Agent")]
public class PipeRequestTests
{
    private readonly AgentFixture m_fixture;

    public PipeRequestTests(AgentFixture fixture)
    {
        m_fixture = fixture;
    }

    /// <summary>
    /// The agent accepts script requests only for this id. The test with the test process's own id
    /// gets refused even with a code that matches that id.
    /// </summary>
    private int ClientId
    {
        get { return m_fixture.Client.Id; }
    }

    /// <summary>
    /// Sends an add-on request for the script as the client does, with the code for its folder.
    /// </summary>
    private AgentResponse AddonRequest(string name, string script, string parameters, int processId)
    {
        // The code is built from the process id and the script's folder, so it matches only a
        // request by that process for a script in that folder.
        string folder = AgentFixture.Win(Path.GetDirectoryName(script));
        return m_fixture.Request(name, AgentFixture.Win(script), parameters, processId, AgentFixture.Code(processId, folder));
    }

    [Fact]
    public void GetAgentVersionAnswersOneDotZero()
    {
        AgentResponse response = m_fixture.Request("GetAgentVersion");

        Assert.Equal(0, response.Result);
        Assert.Equal("1.0", response.Description);
    }

    [Fact]
    public void InstallAddonRunsTheInstallerInItsFolder()
    {
        // The sleep keeps the install running while CheckResult is asked. The script then records
        // its arguments and working directory.
        string script = m_fixture.Script("install", "setup.sh", "sleep 2\necho \"$@|$(pwd)\" > ran.txt");

        AgentResponse started = AddonRequest("InstallAddon", script, "/quiet now", ClientId);
        // A started operation answers 100, and CheckResult on its id answers 110 while it is still
        // running.
        Assert.Equal(100, started.Result);
        Assert.Equal(110, m_fixture.Request("CheckResult", started.RequestID).Result);

        AgentResponse done = m_fixture.WaitForResult(started.RequestID);
        Assert.Equal(0, done.Result);
        Assert.Equal(started.RequestID, done.RequestID);
        string folder = Path.GetDirectoryName(script);
        // The pwd part shows the installer ran inside its own folder, and the parameters reached
        // it as arguments.
        Assert.Equal("/quiet now|" + folder, File.ReadAllText(Path.Combine(folder, "ran.txt")).Trim());
    }

    [Fact]
    public void InstallAddonRefusesUnverifiedRequestsAndReportsFailure()
    {
        string marker = Path.Combine(m_fixture.Root, "refused", "ran.txt");
        string script = m_fixture.Script("refused", "setup.sh", "touch " + marker);
        string folder = AgentFixture.Win(Path.GetDirectoryName(script));

        // Adding 1 to a correct code gives a code that cannot match.
        AgentResponse wrongCode = m_fixture.Request("InstallAddon", AgentFixture.Win(script), "", ClientId,
            AgentFixture.Code(ClientId, folder) + 1);
        int ownId = System.Diagnostics.Process.GetCurrentProcess().Id;
        AgentResponse otherProcess = AddonRequest("InstallAddon", script, "", ownId);
        // A correct process and folder but a missing script file.
        AgentResponse missingFile = AddonRequest("InstallAddon", script + ".missing", "", ClientId);
        // All three requests answer 300 at once and the marker never appears, so no script ran.
        Assert.Equal(new long[] { 300, 300, 300 }, new[] { wrongCode.Result, otherProcess.Result, missingFile.Result });
        Assert.False(File.Exists(marker));

        string failing = m_fixture.Script("failing", "setup.sh", "exit 1");
        AgentResponse started = AddonRequest("InstallAddon", failing, "", ClientId);
        Assert.Equal(100, started.Result);
        // An installer that exits with 1 still starts with 100, and its final result is 600.
        Assert.Equal(600, m_fixture.WaitForResult(started.RequestID).Result);
    }

    [Fact]
    public void UninstallAddonRunsTheUninstallerAndReportsFailure()
    {
        string marker = Path.Combine(m_fixture.Root, "uninstall", "ran.txt");
        string script = m_fixture.Script("uninstall", "remove.sh", "echo \"$@\" > " + marker);

        AgentResponse started = AddonRequest("UninstallAddon", script, "/remove", ClientId);
        Assert.Equal(100, started.Result);
        Assert.Equal(0, m_fixture.WaitForResult(started.RequestID).Result);
        Assert.Equal("/remove", File.ReadAllText(marker).Trim());

        string failing = m_fixture.Script("uninstall-failing", "remove.sh", "exit 1");
        started = AddonRequest("UninstallAddon", failing, "", ClientId);
        // For an uninstaller that exits with 1, the final result is 700.
        Assert.Equal(700, m_fixture.WaitForResult(started.RequestID).Result);
    }

    [Fact]
    public void CheckResultOfAnUnknownIdAnswers210()
    {
        // No request was ever issued with this id.
        Assert.Equal(210, m_fixture.Request("CheckResult", 99999).Result);
    }

    [Fact]
    public void UpgradeB1ClientRunsTheInstallerWhileRequestsAreDenied()
    {
        string marker = Path.Combine(m_fixture.Root, "upgrade", "ran.txt");
        // The four-second sleep keeps the upgrade running past the request sent 1.5 seconds later.
        // That request gets no answer (null), which shows requests are denied during the upgrade.
        string script = m_fixture.Script("upgrade", "upgrade.sh", "sleep 4\ntouch " + marker);
        string folder = AgentFixture.Win(Path.GetDirectoryName(script));

        AgentResponse started = m_fixture.Request("UpgradeB1Client", AgentFixture.Win(script), ClientId,
            AgentFixture.Code(ClientId, folder));
        Assert.Equal(100, started.Result);
        Thread.Sleep(1500);
        Assert.Null(m_fixture.Request("GetAgentVersion"));

        Assert.Equal(0, m_fixture.WaitForResult(started.RequestID).Result);
        Assert.True(File.Exists(marker));

        // A wrong code here still gets a request id, and the refusal (300) arrives through the
        // polled result.
        started = m_fixture.Request("UpgradeB1Client", AgentFixture.Win(script), ClientId, AgentFixture.Code(ClientId, folder) + 1);
        Assert.Equal(300, m_fixture.WaitForResult(started.RequestID).Result);

        // Without an installer path the operation fails on its thread; it ends and the agent goes on.
        started = m_fixture.Request("UpgradeB1Client");
        Assert.NotEqual(0, m_fixture.WaitForResult(started.RequestID).Result);
        // After the failed upgrade, ordinary requests are answered again.
        Assert.Equal(0, m_fixture.Request("GetAgentVersion").Result);
    }

    [Fact]
    public void WriteAddOnsRegistrationFileWritesBesideTheClient()
    {
        string file = Path.Combine(m_fixture.ClientFolder, "AddOnsLocalRegistration.evbetix");
        // The hosting test reads this file and the collection shares one client folder, so any
        // earlier content is put back in the finally block.
        string before = File.Exists(file) ? File.ReadAllText(file) : null;
        try
        {
            // The content travels as Base64 of UTF-16 bytes; the ü checks that a non-ASCII
            // character survives the round trip. TrimEnd lets a trailing newline in the written
            // file pass.
            AgentResponse response = m_fixture.Request("WriteAddOnsRegistrationFile",
                Convert.ToBase64String(Encoding.Unicode.GetBytes("<AddOns>ü</AddOns>")));

            Assert.Equal(0, response.Result);
            Assert.Equal("<AddOns>ü</AddOns>", File.ReadAllText(file).TrimEnd());
        }
        finally
        {
            if (before != null)
            {
                File.WriteAllText(file, before);
            }
        }
    }

    [Fact]
    public void WriteAddOnsInstallFileWritesBesideTheClient()
    {
        AgentResponse response = m_fixture.Request("WriteAddOnsInstallFile",
            Convert.ToBase64String(Encoding.Unicode.GetBytes("<Install/>")));

        Assert.Equal(0, response.Result);
        Assert.Equal("<Install/>", File.ReadAllText(Path.Combine(m_fixture.ClientFolder, "AddOnsInstall.evbetix")).TrimEnd());
    }

    [Fact]
    public void DeployAddonUninstallerFileCopiesOnlyAVerifiedSourceIntoTheClientFolder()
    {
        string source = m_fixture.Script("deploy", "uninstall.sh", "exit 0");
        string folder = AgentFixture.Win(Path.GetDirectoryName(source));
        string refused = Path.Combine(m_fixture.ClientFolder, "refused-uninstall.sh");
        string outside = Path.Combine(m_fixture.Root, "deployed-uninstall.sh");
        string copied = Path.Combine(m_fixture.ClientFolder, "deployed-uninstall.sh");

        // The wrong code is aimed at a target inside the client folder, and the correct code at a
        // target outside it.
        AgentResponse wrongCode = m_fixture.Request("DeployAddonUninstallerFile", AgentFixture.Win(source),
            AgentFixture.Win(refused), ClientId, AgentFixture.Code(ClientId, folder) + 1);
        AgentResponse outsideResponse = m_fixture.Request("DeployAddonUninstallerFile", AgentFixture.Win(source),
            AgentFixture.Win(outside), ClientId, AgentFixture.Code(ClientId, folder));
        AgentResponse response = m_fixture.Request("DeployAddonUninstallerFile", AgentFixture.Win(source),
            AgentFixture.Win(copied), ClientId, AgentFixture.Code(ClientId, folder));

        Assert.Equal(300, wrongCode.Result);
        Assert.False(File.Exists(refused));
        // A target outside the client folder answers -1 even with a valid code, and no file is
        // written there.
        Assert.Equal(-1, outsideResponse.Result);
        Assert.False(File.Exists(outside));
        Assert.Equal(0, response.Result);
        Assert.Equal(File.ReadAllText(source), File.ReadAllText(copied));
    }

    [Fact]
    public void MalformedXmlAndUnknownNamesAnswer200()
    {
        // The closing tag doesn't match its opening tag, so the XML cannot be parsed.
        AgentResponse malformed = m_fixture.Send("<AgentRequest><RequestName>GetAgentVersion</Name></AgentRequest>");
        AgentResponse unknown = m_fixture.Request("FormatDisk");

        Assert.Equal(200, malformed.Result);
        Assert.Equal("Invalid Request XML", malformed.Description);
        Assert.Equal(200, unknown.Result);
        Assert.Equal("invalid operation", unknown.Description);
    }

    [Fact]
    public async Task ThreeClientsAreServedAtOnceAndTheStepsAreLogged()
    {
        using (NamedPipeClientStream first = m_fixture.Connect())
        using (NamedPipeClientStream second = m_fixture.Connect())
        using (NamedPipeClientStream third = m_fixture.Connect())
        {
            // The first two hold their threads; the third is answered all the same.
            Task<AgentResponse> answer = Task.Run(() => AgentFixture.Exchange(third, AgentFixture.RequestXml("GetAgentVersion")));
            // The 15-second delay bounds the wait, and Assert.Same passes only if the third
            // client's answer arrived first.
            Assert.Same(answer, await Task.WhenAny(answer, Task.Delay(TimeSpan.FromSeconds(15))));
            Assert.Equal(0, (await answer).Result);
            // The first two connections are still served after the third.
            Assert.Equal(0, AgentFixture.Exchange(first, AgentFixture.RequestXml("GetAgentVersion")).Result);
            Assert.Equal(0, AgentFixture.Exchange(second, AgentFixture.RequestXml("GetAgentVersion")).Result);
        }

        // The log lives in the test's base directory, and each line holds the level between tab
        // characters. The second message names extension 7 from row 1 of the hosting data.
        string log = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "B1UpdateAgent.log"));
        Assert.Contains("\tInfo\tCheck whether it's running in the hosting environment.", log);
        Assert.Contains("\tInfo\tUpdating status of extension installation to Installed (Extension ID: 7)", log);
    }
}
