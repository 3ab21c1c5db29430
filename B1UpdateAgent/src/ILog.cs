/// <summary>
/// A logger that writes a message at one of five severities.
/// </summary>
public interface ILog
{
    void Debug(string message);

    void Info(string message);

    void Warn(string message);

    void Error(string message);

    void Fatal(string message);
}
