/// <summary>
/// Base for the client components the daemon hands to every operation. Each one holds a name, which
/// operations search for to find their component, a type, a version string, and the service
/// controller given at construction. Subclasses supply local and remote version retrieval and a
/// check for running instances.
/// </summary>
public abstract class ClientComponent 
    {
    protected string m_name;

    protected ClientComponentType m_type;

    protected string m_currentVersion;

    protected IServiceController m_serviceController;

    /// <summary>
    /// Properties
    /// </summary>
    public string ComponentName
    {
        get { return m_name; }
        set { m_name = value; }
    }

    public ClientComponentType ComponentType
    {
        get { return m_type; }
    }

    public string CurrentVersion
    {
        get { return m_currentVersion; }
        set { m_currentVersion = value; }
    }

    public ClientComponent(IServiceController serviceController)
    {
        //initialize m_serviceController
        m_serviceController = serviceController;
    }

    public abstract void RetrieveLocalVersion();

    public abstract void RetrieveRemoteVersion();

    public abstract bool IsAnyInstanceRunning();
}
