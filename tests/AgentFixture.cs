/*
 * An xUnit collection fixture that builds one running agent for all the tests in the "Agent"
 * collection. It starts a copy of /bin/sleep as the client, picks a free loopback port and writes
 * the client registry values that point at it. It then starts SldServer.exe on that port under
 * mono, starts the agent and waits until the SLD server has printed both status patches of the
 * hosting install. Lines the SLD server prints go into SldOutput on an output-reading thread, so
 * every check of that list takes its lock, as WaitFor does. Tests reach the agent over its named
 * pipe with UTF-16 XML requests through Send, Request or Exchange, and poll long operations with
 * WaitForResult. Dispose stops the agent, kills both processes and deletes Root.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the agent once for the run the way the service host does (OnStart), with a running
/// client program at the registered ClientPath and the SLD stand-in holding the hosting rows.
/// </summary>
public class AgentFixture : IDisposable
{
    /// <summary>
    /// Gives the fixture public entry points to the protected OnStart and OnStop.
    /// </summary>
    public class TestAgent : B1UpdateAgent
    {
        public void StartAgent() { OnStart(new string[0]); }

        public void StopAgent() { OnStop(); }
    }

    /// <summary>
    /// A GUID in the folder name gives each run its own folder below the temp path, and Dispose
    /// deletes it with everything in it.
    /// </summary>
    public readonly string Root = Path.Combine(Path.GetTempPath(), "agenttests-" + Guid.NewGuid().ToString("N"));
    public readonly string ClientFolder;
    public readonly string ClientPath;
    public readonly Process Client;
    /// <summary>
    /// Filled from the SLD server's standard output on another thread; read it only while holding
    /// lock(SldOutput).
    /// </summary>
    public readonly List<string> SldOutput = new List<string>();
    public readonly Uri SldService;
    /// <summary>
    /// The files this process held open once the hosting install was done.
    /// </summary>
    public readonly string OpenFilesAfterStart;
    private readonly Process m_sld;
    private readonly TestAgent m_agent = new TestAgent();
    /// <summary>
    /// Read by reflection from the agent's private static field, so the tests connect to the pipe
    /// name the agent itself uses.
    /// </summary>
    private static readonly string s_pipeName = (string)typeof(B1UpdateAgent)
        .GetField("namedPipeName", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

    public AgentFixture()
    {
        ClientFolder = Path.Combine(Root, "client");
        ClientPath = Path.Combine(ClientFolder, "B1Client");
        Directory.CreateDirectory(ClientFolder);
        // A copy of sleep gives a live process whose executable is ClientPath; the argument 600
        // keeps it running for ten minutes.
        File.Copy("/bin/sleep", ClientPath);
        Run("chmod", "+x " + ClientPath);
        Client = Process.Start(ClientPath, "600");

        int port = FreePort();
        // An 8-byte IntPtr means a 64-bit process, so the fixture writes to the same key that
        // B1Client holds for this bitness.
        string key = (string)typeof(B1Client).GetField(IntPtr.Size == 8 ? "m_registryKey64" : "m_registryKey32",
            BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        Registry.SetValue(key, "ClientPath", ClientPath);
        Registry.SetValue(key, "Hosting", "true");
        // These values must be in the registry before StartAgent, and the SLD server below listens
        // on this same port.
        Registry.SetValue(key, "SLDAddress", "http://127.0.0.1:" + port + "/sld/sld.svc");

        SldService = new Uri("http://127.0.0.1:" + port + "/sld/sld0100.svc");
        // StartSld returns only after the server has printed its "listening" line, so the agent
        // finds the service up when it starts.
        m_sld = StartSld(port, HostingTests.WriteData(this));
        m_agent.StartAgent();
        // Both rows patched, 1 Installed and 2 InstallationFailed, marks the hosting install as
        // done; WaitFor gives up after about 60 s.
        WaitFor(() => SldOutput.Contains("ExtensionInstallations(1) Status=Installed")
            && SldOutput.Contains("ExtensionInstallations(2) Status=InstallationFailed"));
        // Lists /proc/<pid>/fd of this test process, which hosts the agent, so tests can inspect
        // the handles still open after the install.
        ProcessStartInfo openFiles = new ProcessStartInfo("ls", "-l /proc/" + Process.GetCurrentProcess().Id + "/fd");
        openFiles.UseShellExecute = false;
        openFiles.RedirectStandardOutput = true;
        using (Process ls = Process.Start(openFiles))
        {
            OpenFilesAfterStart = ls.StandardOutput.ReadToEnd();
        }
    }

    /// <summary>
    /// Kill throws InvalidOperationException when a process has already exited; it is ignored so
    /// that Root is still deleted.
    /// </summary>
    public void Dispose()
    {
        m_agent.StopAgent();
        foreach (Process process in new[] { Client, m_sld })
        {
            try { process.Kill(); } catch (InvalidOperationException) { }
        }
        Directory.Delete(Root, true);
    }

    /// <summary>
    /// Sends one request as the client does and returns the response, or null when the agent
    /// closed the connection without one.
    /// </summary>
    public AgentResponse Send(string requestXml)
    {
        // NamedPipeClientStream.Connect signals a timeout with TimeoutException, which this catch
        // does not handle.
        try
        {
            using (NamedPipeClientStream pipe = Connect())
            {
                return Exchange(pipe, requestXml);
            }
        }
        catch (IOException)
        {
            return null;
        }
    }

    public AgentResponse Request(string name, params object[] arguments)
    {
        return Send(RequestXml(name, arguments));
    }

    /// <summary>
    /// Arguments are numbered from 1 and escaped with SecurityElement.Escape; the name is inserted
    /// as is. Example: ("CheckResult", 7) gives
    /// &lt;AgentRequest&gt;&lt;RequestName&gt;CheckResult&lt;/RequestName&gt;&lt;Argument1&gt;7&lt;/Argument1&gt;&lt;/AgentRequest&gt;.
    /// </summary>
    public static string RequestXml(string name, params object[] arguments)
    {
        StringBuilder xml = new StringBuilder("<AgentRequest><RequestName>" + name + "</RequestName>");
        for (int i = 0; i < arguments.Length; i++)
        {
            xml.AppendFormat("<Argument{0}>{1}</Argument{0}>", i + 1, System.Security.SecurityElement.Escape(arguments[i].ToString()));
        }
        return xml.Append("</AgentRequest>").ToString();
    }

    public NamedPipeClientStream Connect()
    {
        // "." is the local machine.
        NamedPipeClientStream pipe = new NamedPipeClientStream(".", s_pipeName, PipeDirection.InOut);
        pipe.Connect(20000);
        return pipe;
    }

    public static AgentResponse Exchange(NamedPipeClientStream pipe, string requestXml)
    {
        // Encoding.Unicode.GetBytes writes UTF-16LE without a byte-order mark, and the request
        // goes out in one write.
        byte[] bytes = Encoding.Unicode.GetBytes(requestXml);
        pipe.Write(bytes, 0, bytes.Length);
        pipe.Flush();
        // The reader is not disposed, because that would close the pipe, which belongs to the
        // caller.
        StreamReader reader = new StreamReader(pipe, Encoding.Unicode);
        StringBuilder text = new StringBuilder();
        int c;
        // The closing tag is checked before each read, so the loop stops right after
        // </AgentResponse> and does not wait for the pipe to close; a read of -1 (pipe closed)
        // also ends it.
        while (!text.ToString().EndsWith("</AgentResponse>") && (c = reader.Read()) >= 0)
        {
            text.Append((char)c);
        }
        // Only a closed pipe with no text at all gives null; text without the closing tag goes on
        // to the deserializer.
        if (text.Length == 0)
        {
            return null;
        }
        return (AgentResponse)new XmlSerializer(typeof(AgentResponse)).Deserialize(new StringReader(text.ToString()));
    }

    /// <summary>
    /// Asks CheckResult until the operation has ended (the agent may refuse requests meanwhile).
    /// </summary>
    public AgentResponse WaitForResult(long requestId)
    {
        // Up to 120 tries at 500 ms, about 60 s. A null response (refused) and Result 110 are both
        // retried.
        for (int i = 0; i < 120; i++)
        {
            AgentResponse response = Request("CheckResult", requestId);
            if (response != null && response.Result != 110)
            {
                return response;
            }
            Thread.Sleep(500);
        }
        throw new TimeoutException("operation " + requestId + " did not end");
    }

    /// <summary>
    /// The code the client sends: the first four bytes, little-endian, of the MD5 of the UTF-16LE
    /// text "pid|folder".
    /// </summary>
    public static uint Code(int processId, string folder)
    {
        // The text hashed is the process id, a bar and the folder, such as "1234|C:\a", encoded as
        // UTF-16LE.
        byte[] hash = MD5.Create().ComputeHash(Encoding.Unicode.GetBytes(processId + "|" + folder));
        return BitConverter.ToUInt32(hash, 0);
    }

    /// <summary>
    /// A path as the client writes it, with backslashes.
    /// </summary>
    public static string Win(string path)
    {
        // Example: "/tmp/a/b" becomes "\tmp\a\b".
        return path.Replace('/', '\\');
    }

    /// <summary>
    /// Writes an executable shell script into a new folder below Root.
    /// </summary>
    public string Script(string folder, string name, string body)
    {
        // CreateDirectory also succeeds when the folder exists, and WriteAllText overwrites a
        // script of the same name.
        string dir = Path.Combine(Root, folder);
        Directory.CreateDirectory(dir);
        string path = Path.Combine(dir, name);
        File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
        Run("chmod", "+x " + path);
        return path;
    }

    public static void Run(string file, string arguments)
    {
        // The program runs directly without a shell, and its exit code is not checked.
        using (Process process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false }))
        {
            process.WaitForExit();
        }
    }

    private static int FreePort()
    {
        // Port 0 lets the system choose a free loopback port; the listener is stopped so that the
        // SLD server can bind that port.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private Process StartSld(int port, string dataFile)
    {
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SldServer.exe");
        // SldServer.exe is taken from the test output folder; both paths are quoted so spaces in
        // them survive.
        ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + port + " \"" + dataFile + "\"");
        info.UseShellExecute = false;
        info.RedirectStandardOutput = true;
        Process process = Process.Start(info);
        // Runs on an output-reading thread; null Data marks the end of the stream and is not
        // added.
        process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (SldOutput) SldOutput.Add(e.Data); };
        process.BeginOutputReadLine();
        WaitFor(() => SldOutput.Exists(line => line.StartsWith("listening")));
        return process;
    }

    /// <summary>
    /// Polls up to 240 times at 250 ms, about 60 s, then throws TimeoutException. The condition
    /// runs under lock(SldOutput), so it never sees the list while a line is being added.
    /// </summary>
    public void WaitFor(Func<bool> condition)
    {
        for (int i = 0; i < 240; i++)
        {
            lock (SldOutput)
            {
                if (condition())
                {
                    return;
                }
            }
            Thread.Sleep(250);
        }
        throw new TimeoutException("condition not met");
    }
}

/// <summary>
/// Under xUnit, every test class marked [Collection("Agent")] shares the one AgentFixture instance,
/// created before the first of them and disposed after the last.
/// </summary>
[CollectionDefinition("Agent")]
public class AgentCollection : ICollectionFixture<AgentFixture>
{
}
