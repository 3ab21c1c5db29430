/*
 * Answers a version query synchronously with Result 0 and a fixed version string.
 */
using System.Xml.Serialization;

public class GetAgentVersionOperation : SynchronousUpdateOperation
{
    protected override void Do()
    {
        this.Result = 0;
        this.Description = "1.0";
    }
}
