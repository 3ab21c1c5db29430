/*
 * Runs an add-on uninstaller on its own thread after verifying it. The constructor takes the
 * uninstaller path, its arguments, the client process ID and the verification code from the four
 * request arguments. Prepare checks on the pipe thread that the uninstaller file exists and that
 * the client runs from its installed path. The daemon only starts Do after that check passes.
 */
using System;
using System.Collections.Generic;

public class UninstallAddonOperation : AsynchronousUpdateOperation
{
    public UninstallAddonOperation(List<ClientComponent> components, List<string> parameters)
    {
        // Initialize m_addon
        foreach (ClientComponent component in components)
        {
            // The last component named B1Addon wins; if it is not a B1Addon instance, m_addon
            // stays null and Prepare refuses.
            if (component.ComponentName == "B1Addon")
            {
                this.m_addon = component as B1Addon;
            }
        }

        // Initialize other variables.
        try
        {
            this.m_uninstallerPath = parameters[0];
            this.m_uninstallerParameters = parameters[1];
            this.m_B1ClientProcessID = Convert.ToInt32(parameters[2], 10);
            this.m_verificationCode = Convert.ToUInt32(parameters[3], 10);
        }
        catch
        {
            LogManager.Instance.GetLogger().Error("UninstallAddonOperation: Exception in converting parameters.");
            throw;
        }
    }

    public override bool Prepare()
    {
        if (m_addon == null)
        {
            return false;
        }

        // Verify gets the uninstaller's folder, cut at the last backslash, for its verification.
        bool isVerified = m_addon.Verify(this.m_uninstallerPath, this.m_B1ClientProcessID,
            this.m_verificationCode, '\\');

        if (!isVerified)
        {
            // A failed check sets 300 here, and the daemon returns this Result with RequestID 0.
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

        // Uninstall yields 0 on exit code 0 and 700 when the process cannot start or exits
        // non-zero.
        this.Result = m_addon.Uninstall(this.m_uninstallerPath, this.m_uninstallerParameters);
        this.Description = (this.Result == 0)
            ? "B1 Addon uninstalled successfully" : "B1 Addon failed to uninstall";
    }

    private string m_uninstallerPath;

    private string m_uninstallerParameters;

    private int m_B1ClientProcessID;

    private uint m_verificationCode;

    private B1Addon m_addon;
}
