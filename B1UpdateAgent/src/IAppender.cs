/// <summary>
/// Writes a formatted log line to its destination.
/// </summary>
public interface IAppender
{
    void Append(string logString);
}
