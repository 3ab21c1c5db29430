using System;
using System.Text;
using System.ServiceProcess;
using System.Threading;
using System.IO;
using System.Xml.Serialization;
using Evbetix.ClientAgent;

/// <summary>
/// B1 Update Agent is the entry point of this application,
/// it implements two duty,
/// 1. response client's update requests received over a named pipe, and the 
/// 2. control the lifetime of the application
/// </summary>
public class B1UpdateAgent : ServiceBase, IServiceController
{
    // Constant
    static int SERVER_THREAD_COUNT = 3;
    /// <summary>
    /// The Global\ prefix makes the named mutex visible from every session, not just the service's
    /// own.
    /// </summary>
    static string AgentRunningMutexName = @"Global\SAPB1ClientUpdateAgentRunningFlag";

    

    // Private variables
    private UpdateDaemon m_daemon;

    private Thread[] m_serviceThreads;

    private System.Threading.Mutex m_serviceRunningFlag;

    // A flag indicating whether deny service requests,
    // it maybe set to true temporarily for performing service upgrade,
    // client application upgrade or module update
    private bool m_denyService;
    
    public B1UpdateAgent() {
        this.ServiceName = "SAP Business One Client Agent";
    }

    public static void Main()
    {
        B1UpdateAgent agent = new B1UpdateAgent();

        //If the entry method is called from VS debugger directly, we should start the
        //service directly instead of wait for SCM to start it.
        //else, run as a service and wait for SCM's start command
        if (Environment.UserInteractive)
        {
            // Interactive runs start the pipe threads directly, since no service controller will
            // call OnStart.
            agent.Start();
        }
        else
        {
            ServiceBase.Run(agent);
        }
    }

    protected override void OnStart(string[] args)
    {
        Start();
    }

    private void Start()
    {
        // Create and initialize Update Daemon with current context information
        m_daemon = new UpdateDaemon(this);

        // Create and initialize server threads (the working threads which communicate with clients)
        m_serviceThreads = new Thread[SERVER_THREAD_COUNT];
        // Created already owned, so the named mutex stays held from start-up until OnStop disposes
        // it.
        m_serviceRunningFlag = new System.Threading.Mutex(true, B1UpdateAgent.AgentRunningMutexName);

        // Start the ClientAgentService service.
        Evbetix.ClientAgent.ClientAgentService.Start();

        // Each thread runs its own pipe server loop, so up to SERVER_THREAD_COUNT clients are
        // served at once.
        for (int i = 0; i < SERVER_THREAD_COUNT; i++)
        {
            m_serviceThreads[i] = new Thread(new ThreadStart(ServiceProc));
            m_serviceThreads[i].Start();
        }
    }


    /// <summary>
    /// The flag is set first so no new request is taken, then this blocks until operations in
    /// progress finish.
    /// </summary>
    public void DenyServiceRequests()
    {
        m_denyService = true;

        //wait until all running operations return
        m_daemon.WaitForCompletionOfOtherRunningOperations();
    }

    public void AllowServiceRequests()
    {
        m_denyService = false;
    }

    /// <summary>
    /// The mutex is released first, then the pipe threads end, then the daemon's asynchronous
    /// operations stop.
    /// </summary>
    protected override void OnStop()
    {
        if(m_serviceRunningFlag != null)
        {
            m_serviceRunningFlag.Dispose();
        }

        for (int i = 0; i < SERVER_THREAD_COUNT; i++)
        {
            m_serviceThreads[i].Abort();
        }

        // Stop the running asynchronous operations
        m_daemon.StopRunningOperations();
        
        // notify the base class to stop.
        base.OnStop();
    }

    private void ServiceProc()
    {
        while(true)
        {    
            // While requests are denied, no pipe is opened; the flag is polled every 3 seconds.
            if (m_denyService)
            {
                Thread.Sleep(3000);
                continue;
            }

            NamedPipeStream serverStream = NamedPipeStream.CreateWithAuthenticationEnabled(namedPipeName,
                NamedPipeStream.ServerMode.Bidirectional);

            serverStream.Listen();

            // Checked again after a client connects, since the flag may have changed while
            // waiting; a denied client is disconnected with no reply.
            if (!m_denyService)
            {
                try
                {
                    StringBuilder requestXMLStringBuilder = new StringBuilder();
                    StreamReader sr = new StreamReader(serverStream, System.Text.Encoding.Unicode);

                    // Reads one character at a time until the text ends with the closing request
                    // tag, or the pipe is closed with no data left; UTF-16 is used both ways.
                    while(serverStream.IsConnected || serverStream.DataAvailable)
                    {
                        requestXMLStringBuilder.Append((char)sr.Read());
                        if (requestXMLStringBuilder.ToString().EndsWith(B1UpdateAgent.endMarkOfRequest))
                        {
                            break;
                        }
                    }

                    string responseXML = ProcessRequest(requestXMLStringBuilder.ToString());

                    StreamWriter sw = new StreamWriter(serverStream, System.Text.Encoding.Unicode);
                    sw.Write(responseXML);
                    sw.Flush();
                }
                catch
                {
                    LogManager.Instance.GetLogger().Error("Unhandled exception in request processing");
                }
            }

            // Reached after a reply, an error or a denial, so the loop can listen for the next
            // client.
            serverStream.Disconnect();
        }
    }

    /// <summary>
    /// this method deserialize
    /// </summary>
    private string ProcessRequest(string requestXML)
    {
        // Try to deserialize the request
        AgentRequest request = null;

        // Any parse failure leaves request null, which yields the Result 200 "Invalid Request XML"
        // response.
        try
        {
            XmlSerializer serializer = new XmlSerializer(typeof(AgentRequest));
            MemoryStream ms = new MemoryStream();
            TextWriter tw = new StreamWriter(ms);
            tw.Write(requestXML);
            tw.Flush();
            ms.Seek(0, SeekOrigin.Begin);
            request = (AgentRequest)serializer.Deserialize(ms);
        }
        catch
        {
            LogManager.Instance.GetLogger().Error("Unhandled exception in deserializing request");
        }

        AgentResponse response = null;
        if (request == null)
        {
            response = new AgentResponse();
            response.Result = 200;
            response.Description = "Invalid Request XML";
        }
        else
        {
            // Process the request
            response = m_daemon.ProcessRequest(request);
        }

        // Stays empty if serialization fails, so the client then receives no text.
        string responseXML = "";
        try
        {
            XmlSerializer responseSerializer = new XmlSerializer(typeof(AgentResponse));
            MemoryStream responseMemoryStream = new MemoryStream();
            responseSerializer.Serialize(responseMemoryStream, response);
            responseMemoryStream.Flush();
            responseMemoryStream.Seek(0, SeekOrigin.Begin);
            StreamReader reader = new StreamReader(responseMemoryStream);
            responseXML = reader.ReadToEnd();
        }
        catch
        {
            LogManager.Instance.GetLogger().Error("Unhandled exception in serializing response");
        }

        return responseXML;
    }

    static string namedPipeName = "SAPBusinessOneUpdateAgentNamedPipe";
    /// <summary>
    /// A request is complete once the received text ends with this tag.
    /// </summary>
    static string endMarkOfRequest = "</AgentRequest>";
    static long maxRequestLength = 5242880;
}
