/*
 * Formats a log line as local time to a ten-thousandth of a second, severity and message,
 * separated by tabs.
 */
using System;

public class PatternLayout : ILayout
{
    public string
        Format(Severity severity, string message)
    {
        string format = "M/d/yyyy HH:mm:ss:ffff";
        return DateTime.Now.ToString(format) + "\t" + severity.ToString() + "\t" + message;
    }
}
