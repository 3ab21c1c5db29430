/*
 * Upgrades the client on its own thread by handing an installer path, client process ID and
 * verification code to the client component. Unlike the add-on operations, it reads only the first
 * three request arguments, and its Prepare performs no check.
 */
using System;
using System.Collections.Generic;

public class UpgradeB1ClientOperation : AsynchronousUpdateOperation
{
    public UpgradeB1ClientOperation(List<ClientComponent> components, List<string> parameters)
    {
        // Initialize m_client
        foreach (ClientComponent component in components)
        {
            // Only a component named B1Client of type B1Client is used; otherwise Do returns
            // without setting Result.
            if (component.ComponentName == "B1Client")
            {
                this.m_client = component as B1Client;
            }
        }

        // Initialize other variables.
        try
        {
            this.m_installerPath = parameters[0];
            // The second and third arguments must be decimal; a parse failure is logged and
            // rethrown, so the request yields no operation.
            this.m_B1ClientProcessID = Convert.ToInt32(parameters[1], 10);
            this.m_verificationCode = Convert.ToUInt32(parameters[2], 10);
        }
        catch
        {
            LogManager.Instance.GetLogger().Error("UpgradeB1ClientOperation: Exception in converting parameters.");
            throw;
        }
    }

    /// <summary>
    /// Always true, so the daemon starts an upgrade whenever no other upgrade is running.
    /// </summary>
    public override bool Prepare()
    {
        return true;
    }

    protected override void Do()
    {
        if (m_client == null)
        {
            return;
        }

        this.Result = m_client.Upgrade(this.m_installerPath, this.m_B1ClientProcessID, this.m_verificationCode);
        this.Description = (this.Result == 0)
            ? "B1 Client upgraded successfully" : "B1 Client failed to upgrade";
    }

    private string m_installerPath;

    private int m_B1ClientProcessID;

    private uint m_verificationCode;

    private B1Client m_client;
}
