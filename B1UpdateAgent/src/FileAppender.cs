using System;
using System.IO;

/// <summary>
/// Appends each log line to B1UpdateAgent.log in the application's base directory.
/// </summary>
public class FileAppender : IAppender
{
    private string m_fileName;

    public FileAppender()
    {
        m_fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "B1UpdateAgent.log");
    }

    public void Append(string logString)
    {
        File.AppendAllText(m_fileName, logString + Environment.NewLine);
    }
}
