using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// This class is an concrete implementation of ClientComponent class for the client
/// application itself: it finds the installed client and upgrades it.
/// </summary>
public class B1Client : ClientComponent
{
    // The registry key that the client's installer writes, in the 32-bit view.
    private const string m_registryKey32 = @"HKEY_LOCAL_MACHINE\SOFTWARE\SAP\SAP Manage";
    private const string m_registryKey64 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\SAP\SAP Manage";

    public B1Client(IServiceController serviceController)
            : base(serviceController)
    {
        //initialize m_type
        m_type = ClientComponentType.B1Client;
        m_name = "B1Client";
    }

    public override void RetrieveLocalVersion()
    { }

    public override void RetrieveRemoteVersion()
    { }

    public override bool IsAnyInstanceRunning()
    {
        return false;
    }

    /// <summary>
    /// The full path of the installed client executable, from the value ClientPath; empty when
    /// the value is absent.
    /// </summary>
    public static string GetB1ClientInstalledFullPath()
    {
        // A 64-bit process reads the Wow6432Node view, as Settings does.
        string key = IntPtr.Size == 8 ? m_registryKey64 : m_registryKey32;
        object val = Microsoft.Win32.Registry.GetValue(key, "ClientPath", null);
        return val == null ? "" : val.ToString();
    }

    /// <summary>
    /// The full path of the executable of the given process; empty when it cannot be read.
    /// </summary>
    public static string GetProcessFullPathWithId(int processId)
    {
        try
        {
            return Process.GetProcessById(processId).MainModule.FileName;
        }
        catch (Exception ex)
        {
            LogManager.Instance.GetLogger().Error("GetProcessFullPathWithId failed, " +
                "exception description: " + ex.Message);
            return "";
        }
    }

    /// <summary>
    /// True when the code is the first four bytes, little-endian, of the MD5 of the UTF-16LE
    /// text "processId|directory", as the client computes it for its request.
    /// </summary>
    public static bool DoVerification(int processId, uint verificationCode, string directory)
    {
        byte[] text = Encoding.Unicode.GetBytes(processId + "|" + directory);
        byte[] hash;
        using (MD5 md5 = MD5.Create())
        {
            hash = md5.ComputeHash(text);
        }
        uint expected = (uint)(hash[0] | hash[1] << 8 | hash[2] << 16 | hash[3] << 24);
        return expected == verificationCode;
    }

    /// <summary>
    /// Runs the verified client installer while the agent denies other requests.
    /// Returns 0 on success, 300 when verification fails and 500 when the installer fails.
    /// </summary>
    public long Upgrade(string installerPath, int processId, uint verificationCode)
    {
        int cut = installerPath.LastIndexOf('\\');
        if (cut < 0 || !DoVerification(processId, verificationCode, installerPath.Substring(0, cut)))
        {
            LogManager.Instance.GetLogger().Error("Client upgrade: verification failed.");
            return 300;
        }

        m_serviceController.DenyServiceRequests();
        try
        {
            return B1Addon.Launch(installerPath, "") ? 0 : 500;
        }
        finally
        {
            m_serviceController.AllowServiceRequests();
        }
    }
}
