// ReSharper disable once CheckNamespace
public class Logger : ILog
{
    /// <summary>
    /// Each instance has its own appender, layout and lock, so separate Logger instances do not
    /// serialize their writes against each other.
    /// </summary>
    public Logger()
    {
        _appender = new FileAppender();
        _layout = new PatternLayout();
        _syncObj = new object();
    }

    public void Debug(string message)
    {
        if (IsDebugEnabled())
        {
            // The lock makes formatting and appending one message a single step, so messages
            // written to the same logger from different threads cannot interleave.
            lock (_syncObj)
            {
                var logString = _layout.Format(Severity.Debug, message);
                _appender.Append(logString);
            }
        }
    }

    public void Error(string message)
    {
        if (IsErrorEnabled())
        {
            lock (_syncObj)
            {
                var logString = _layout.Format(Severity.Error, message);
                _appender.Append(logString);
            }
        }

    }

    public void Fatal(string message)
    {
        if (IsFatalEnabled())
        {
            lock (_syncObj)
            {
                var logString = _layout.Format(Severity.Fatal, message);
                _appender.Append(logString);
            }
        }
    }

    public void Info(string message)
    {
        if (IsInfoEnabled())
        {
            lock (_syncObj)
            {
                var logString = _layout.Format(Severity.Info, message);
                _appender.Append(logString);
            }
        }

    }

    /// <summary>
    /// Warn writes with Severity.Warning.
    /// </summary>
    public void Warn(string message)
    {
        if (IsWarnEnabled())
        {
            lock (_syncObj)
            {
                var logString = _layout.Format(Severity.Warning, message);
                _appender.Append(logString);
            }
        }
    }

    /// <summary>
    /// Returns true, so every Debug message is written; the other Is…Enabled checks below do the
    /// same for their own severities.
    /// </summary>
    private bool IsDebugEnabled()
    {
        return true;
    }

    private bool IsErrorEnabled()
    {
        return true;
    }

    private bool IsFatalEnabled()
    {
        return true;
    }

    private bool IsInfoEnabled()
    {
        return true;
    }

    private bool IsWarnEnabled()
    {
        return true;
    }

    #region localvariable
    private IAppender _appender;
    private ILayout _layout;
    private object _syncObj;
    #endregion localvariable
}
