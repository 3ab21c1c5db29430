public class LogManager
{
    //the singleton instance of LogManager
    private static LogManager _instance;

    //a logger instance
    private ILog logger;

    //single thread sync flag
    private static object _syncObj = new object();

    // Get the instance of log manager
    public static LogManager Instance
    {
        get
        {
            // The outer check avoids locking once created; the inner check stops two waiting
            // threads from each constructing an instance.
            if (_instance == null)
            {
                lock (_syncObj)
                {
                    if (_instance == null)
                        _instance = new LogManager();
                }
            }

            return _instance;
        }
    }

    private LogManager()
    {
        logger = new Logger();
    }

    public ILog GetLogger()
    {
        return logger;
    }

}
