/// <summary>
/// Request read from the pipe's XML: an operation name and up to four string arguments.
/// </summary>
public class AgentRequest
{
    public string RequestName;
    public string Argument1;
    public string Argument2;
    public string Argument3;
    public string Argument4;
    public AgentRequest()
    { }
}
