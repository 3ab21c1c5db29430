/*
 * Writes client-supplied text to the add-on registration file in the client's installation folder,
 * synchronously. The first request argument holds the text as Base64-encoded UTF-16. Do passes the
 * decoded text to the add-on component and reports 0 when the file is written, or -1 on a write
 * error.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

public class WriteAddOnsRegistrationFileOperation : SynchronousUpdateOperation
{
    public WriteAddOnsRegistrationFileOperation(List<ClientComponent> components, List<string>parameters)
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
            Byte[] bytes = Convert.FromBase64String(parameters[0]);
            // Decoding happens in the constructor, so a null or malformed argument is logged and
            // rethrown before any operation exists.
            this.m_content = System.Text.Encoding.Unicode.GetString(bytes);
        }
        catch
        {
            LogManager.Instance.GetLogger().Error("WriteAddOnsRegistrationFileOperation: Exception in decoding base64 string.");
            throw;
        }
    }

    protected override void Do()
    {
        // Without an add-on component the reply keeps Result 0 and a null Description.
        if (this.m_addon == null)
        {
            return;
        }

        this.Result = this.m_addon.WriteAddOnsRegistrationFile(this.m_content);
        this.Description = (this.Result == 0)
            ? "Write to xml file successfully" : "Failed to write to xml file";       
    }

    private string m_content;

    private B1Addon m_addon;
}
