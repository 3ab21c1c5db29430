/// <summary>
/// Turns a message and its severity into a log line.
/// </summary>
public interface ILayout
{
    string Format(Severity severity, string message);
}
