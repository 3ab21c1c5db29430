/*
 * Turns each decoded request into an update operation and runs it, tracking asynchronous ones by
 * numeric ID. CreateUpdateOperation maps the request name to an operation class. ProcessRequest
 * runs synchronous operations inline and starts at most one asynchronous operation per name,
 * adding it to the shared running list. When that operation's thread finishes, its event moves it
 * to the finished list, where CheckResultOperation reads its outcome.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Collections;
using System.Threading;
using Ionic.Zip;


public class UpdateDaemon
{
    // Private variables
    private static object m_lock = new object();
    /// <summary>
    /// Static and shared by every daemon instance. It holds only asynchronous operations that
    /// passed Prepare and have not yet raised their finish event.
    /// </summary>
    private static ArrayList m_runningOperations = ArrayList.Synchronized(new ArrayList());
    private static ArrayList m_finishedOperations = ArrayList.Synchronized(new ArrayList());
    /// <summary>
    /// Pre-incremented when an operation starts, so the first started operation gets ID 1.
    /// </summary>
    private int m_lastOperationID = 0;
    private ClientComponentCenter m_componentCenter;


    public UpdateDaemon(IServiceController serviceController)
    {
        // Create the client component center and fill it with client components.
        m_componentCenter = new ClientComponentCenter();
        ClientComponentFactory factory = new ClientComponentFactory(serviceController);
        m_componentCenter.Components = factory.CreateClientComponents();
    }

    public void StopRunningOperations()
    {
        lock (UpdateDaemon.m_lock)
        {
            // The cast holds because only asynchronous operations are ever added to the running
            // list; the lock keeps the finish handler from changing the list mid-loop.
            foreach (AsynchronousUpdateOperation operation in m_runningOperations)
            {
                operation.Stop();
            }
        }
    }

    public void WaitForCompletionOfOtherRunningOperations()
    {
        // Polls every two seconds without taking m_lock and has no time limit; it returns once at
        // most one operation remains in the running list.
        while (m_runningOperations.Count > 1)
        {
            Thread.Sleep(2000);
        }
    }

    /// <summary>
    /// Synchronous lookup of an asynchronous operation by the ID in the first request argument; if
    /// that argument is missing, it converts to 0, which no started operation has.
    /// </summary>
    public class CheckResultOperation : SynchronousUpdateOperation
    {
        private int m_operationID;

        public CheckResultOperation(List<string> parameters)
        {
            try
            {
                this.m_operationID = Convert.ToInt32(parameters[0], 10);
            }
            catch
            {
                LogManager.Instance.GetLogger().Error("CheckResultOperation: Exception in converting parameters.");
                throw;
            }
        }

        protected override void Do()
        {
            // Both lists are searched under the lock the finish handler uses, so an operation
            // moving between them is never missed.
            lock(UpdateDaemon.m_lock)
            {
                // Check in the running operations
                UpdateOperation runningOperation = null;
                foreach(UpdateOperation operation in UpdateDaemon.m_runningOperations)
                {
                    if(operation.OperationID == m_operationID)
                    {
                        runningOperation = operation;
                        break;
                    }
                }

                if(runningOperation != null)
                {
                    this.OperationID = runningOperation.OperationID;
                    this.Result = 110;
                    this.Description = "The operation is in progress";
                    return;
                }

                // Check in the finished operations
                UpdateOperation finishedOperation = null;
                foreach(UpdateOperation operation in UpdateDaemon.m_finishedOperations)
                {
                    if(operation.OperationID == m_operationID)
                    {
                        finishedOperation = operation;
                        break;
                    }
                }

                // A finished operation whose Do returned without assigning Result still reports
                // the 100 and start text ProcessRequest gave it.
                if(finishedOperation != null)
                {
                    this.OperationID = finishedOperation.OperationID;
                    this.Result = finishedOperation.Result;
                    this.Description = finishedOperation.Description;
                    return;
                }

                // Not existing
                this.Result = 210;
                this.Description = "The specified operation does not exist";
            }
            return;
        }
    }

    /// <summary>
    /// Returns null for any request name outside the switch, including null. A constructor that
    /// cannot parse its arguments throws, and that exception leaves this method and ProcessRequest.
    /// </summary>
    public UpdateOperation CreateUpdateOperation(AgentRequest request)
    {
        UpdateOperation updateOperation = null;
        // Always four entries in argument order, null where an argument is absent, so constructors
        // index 0 to 3 without range errors.
        List<string> operationParameters = GetParametersFromAgentRequest(request);

        switch(request.RequestName)
        {
            case "UpgradeB1Client":
                updateOperation = new UpgradeB1ClientOperation(m_componentCenter.Components, operationParameters);
                break;
            case "InstallAddon":
                updateOperation = new InstallAddonOperation(m_componentCenter.Components, operationParameters);
                break;
            case "UninstallAddon":
                updateOperation = new UninstallAddonOperation(m_componentCenter.Components, operationParameters);
                break;
            case "CheckResult":
                updateOperation = new UpdateDaemon.CheckResultOperation(operationParameters);
                break;
            case "GetAgentVersion":
                updateOperation = new GetAgentVersionOperation();
                break;
            case "WriteAddOnsRegistrationFile":
                updateOperation = new WriteAddOnsRegistrationFileOperation(m_componentCenter.Components, operationParameters);
                break;
            case "WriteAddOnsInstallFile":
                updateOperation = new WriteAddOnsInstallFileOperation(m_componentCenter.Components, operationParameters);
                break;
            case "DeployAddonUninstallerFile":
                updateOperation = new DeployAddonUninstallerOperation(m_componentCenter.Components, operationParameters);
                break;
        }

        if (updateOperation != null)
        {
            // This name is the key ProcessRequest uses to refuse a second operation of the same
            // kind while one runs.
            updateOperation.OperationName = request.RequestName;
        }
        return updateOperation;
    }

    public AgentResponse ProcessRequest(AgentRequest request)
    {
        AgentResponse response = new AgentResponse();
        response.Result = 200;
        response.Description = "invalid operation";

        UpdateOperation operation = CreateUpdateOperation(request);
        if (operation == null)
        {
            return response;
        }

        // Synchronous operations run on the calling pipe thread; no ID is assigned, so RequestID
        // is 0 unless the operation sets it, as CheckResultOperation does.
        if (operation.IsSynchronousCall())
        {
            operation.Execute();
            response = GetResponseFromUpdateOperation(operation);
        }
        else
        {
            // The duplicate check, ID assignment and list insertion share one lock, so two pipe
            // threads cannot start same-named operations or draw the same ID.
            lock(UpdateDaemon.m_lock)
            {
                // Check if there are other running operations of the same type.
                UpdateOperation originalOperation = null;
                foreach (UpdateOperation runningOperation in m_runningOperations)
                {
                    if (runningOperation.OperationName == operation.OperationName)
                    {
                        originalOperation = runningOperation;
                        break;
                    }
                }

                // The new operation is discarded, and the reply gives the running one's ID with
                // 110 for later CheckResult polling.
                if (originalOperation != null)
                {
                    operation.OperationID = originalOperation.OperationID;
                    operation.Result = 110;
                    operation.Description = "The operation is in progress";
                    response = GetResponseFromUpdateOperation(operation);
                }
                else
                {
                    if (((AsynchronousUpdateOperation)operation).Prepare())
                    {
                        // Assign an OperationID to the operation, and add it to the container of running operations
                        operation.OperationID = ++m_lastOperationID;
                        operation.Result = 100;
                        operation.Description = "The operation is started";
                        // Built before Execute, so the reply always shows 100 and the new ID, e.g.
                        // 3 when m_lastOperationID was 2.
                        response = GetResponseFromUpdateOperation(operation);
                        ((AsynchronousUpdateOperation)operation).UpdateOperationFinishEvent
                            += new AsynchronousUpdateOperation.UpdateOperationFinishHandler(OnAsynchronousUpdateOperationFinish);
                        // Subscribing and adding happen before Execute starts the thread, so the
                        // finish handler always finds the operation, and its lock waits until this
                        // block exits.
                        m_runningOperations.Add(operation);
                        operation.Execute();
                    }
                    else
                    {
                        response = GetResponseFromUpdateOperation(operation);
                    }
                }
            }
        }        

        return response;
    }


    private List<string> GetParametersFromAgentRequest(AgentRequest request)
    {
        List<string> parameters = new List<string>();
        parameters.Add(request.Argument1);
        parameters.Add(request.Argument2);
        parameters.Add(request.Argument3);
        parameters.Add(request.Argument4);

        return parameters;
    }

    private AgentResponse GetResponseFromUpdateOperation(UpdateOperation operation)
    {
        AgentResponse response = new AgentResponse();
        response.Result = operation.Result;
        response.Description = operation.Description;
        response.RequestID = operation.OperationID;
        
        return response;
    }

    /// <summary>
    /// Runs on the operation's worker thread after Do ends.
    /// </summary>
    private void OnAsynchronousUpdateOperationFinish(object sender, AsynchronousUpdateOperation.UpdateOperationFinishEventArgs args)
    {
        lock(UpdateDaemon.m_lock)
        {
            m_runningOperations.Remove(sender);
            m_finishedOperations.Add(sender);
        }
    }

    /// <summary>
    /// Lets outside code hold the same lock while it reads or changes the operation lists.
    /// </summary>
    public static object SynchronizedRoot
    {
        get { return m_lock; }
    }
}
