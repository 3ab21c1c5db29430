/*
 * Copies an add-on uninstaller file to a requested destination as a synchronous operation. The
 * constructor picks the add-on component and parses the four request arguments. Do verifies the
 * source path against the running client process before copying. It reports 300 when verification
 * fails, otherwise 0 or -1 from the copy.
 */
using System;
using System.Collections.Generic;

public class DeployAddonUninstallerOperation : SynchronousUpdateOperation
{
    public DeployAddonUninstallerOperation(List<ClientComponent> components, List<string> parameters)
    {
        // Initialize m_addon
        foreach (ClientComponent component in components)
        {
            if (component.ComponentName == "B1Addon")
            {
                this.m_addon = component as B1Addon;
            }
        }

        // Initialize other variables.
        try
        {
            this.m_sourceFile = parameters[0];
            this.m_destFile = parameters[1];
            // Arguments three and four must be decimal integers; a parse error is logged and
            // rethrown, so no operation is created for the request.
            m_B1ClientProcessID = Convert.ToInt32(parameters[2], 10);
            m_verificationCode = Convert.ToUInt32(parameters[3], 10);
        }
        catch
        {
            LogManager.Instance.GetLogger().Error("DeployAddonUninstallerOperation: " + 
                "Exception in converting parameters.");
            throw;
        }
    }

    protected override void Do()
    {
        // Without an add-on component Do returns before setting Result, so the reply carries 0 and
        // a null Description.
        if (this.m_addon == null)
        {
            return;
        }

        bool isVerified = m_addon.Verify(this.m_sourceFile, this.m_B1ClientProcessID,
            this.m_verificationCode, '\\');

        if (!isVerified)
        {
            this.Result = 300;
            this.Description = "Verification failed";
            return;
        }

        this.Result = this.m_addon.DeployAddonUninstaller(this.m_sourceFile, this.m_destFile);

        this.Description = (this.Result == 0)
            ? "File was copied successfully." : "Failed to copy file.";
    }

    private string m_sourceFile;

    private string m_destFile;

    private int m_B1ClientProcessID;

    private uint m_verificationCode;

    private B1Addon m_addon;
}
