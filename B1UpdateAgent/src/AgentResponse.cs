/// <summary>
/// Reply serialized back to the pipe client: tracking ID, numeric result code and text.
/// </summary>
public class AgentResponse
{
    public long RequestID;
    public long Result;
    public string Description;

    public AgentResponse()
    { }
}
