/*
 * Runs an add-on installer on its own thread after verifying it. The constructor picks the add-on
 * component and parses the four request arguments. Prepare runs on the pipe thread under the
 * daemon's lock and checks the installer against the running client. The daemon starts Do only
 * when that check passes, and Do launches the installer and waits for it to exit.
 */
using System;
using System.Collections.Generic;

public class InstallAddonOperation : AsynchronousUpdateOperation
{
    public InstallAddonOperation(List<ClientComponent> components, List<string> parameters)
    {
        // Initialize m_addon
        foreach (ClientComponent component in components)
        {
            // A component named B1Addon that is not a B1Addon instance leaves m_addon null; with
            // several matches the last one wins.
            if (component.ComponentName == "B1Addon")
            {
                this.m_addon = component as B1Addon;
            }
        }

        // Initialize other variables.
        try
        {
            this.m_installerPath = parameters[0];
            this.m_installerParameters = parameters[1];
            this.m_B1ClientProcessID = Convert.ToInt32(parameters[2], 10);
            this.m_verificationCode = Convert.ToUInt32(parameters[3], 10);
        }
        catch
        {
            LogManager.Instance.GetLogger().Error("InstallAddonOperation: Exception in converting parameters.");
            throw;
        }
    }

    public override bool Prepare()
    {
        // A null add-on makes Prepare refuse without setting Result, so the daemon's reply carries
        // 0 and no ID.
        if (m_addon == null)
        {
            return false;
        }

        // The backslash makes Verify pass the installer's folder, e.g. C:\X\setup.exe gives C:\X.
        bool isVerified = m_addon.Verify(this.m_installerPath, this.m_B1ClientProcessID,
            this.m_verificationCode, '\\');

        if (!isVerified)
        {
            this.Result = 300;
            this.Description = "Verification failed";
        }

        return isVerified;
    }

    protected override void Do()
    {
        if (m_addon == null)
        {
            return;
        }

        // Install gives 0 when the installer exits with code 0, and 600 when it fails to start or
        // exits with any other code.
        this.Result = m_addon.Install(this.m_installerPath, this.m_installerParameters);
        this.Description = (this.Result == 0)
            ? "B1 Addon installed successfully" : "B1 Addon failed to install";
    }

    private string m_installerPath;

    private string m_installerParameters;

    private int m_B1ClientProcessID;

    private uint m_verificationCode;

    private B1Addon m_addon;
}
