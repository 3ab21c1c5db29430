/*
 * Defines the two kinds of operation the daemon runs. A synchronous one does its work inside
 * Execute on the caller's thread. An asynchronous one runs Do on a new thread and then raises its
 * finish event, which the daemon uses to move it to the finished list. OperationName, OperationID,
 * Result and Description are public fields that both the daemon and the operation write.
 */
using System;
using System.Threading;

public abstract class UpdateOperation
{
    /// <summary>
    /// Operation properties
    /// </summary>
    public string OperationName;
    public long OperationID;
    
    /// <summary>
    /// Operation result
    /// </summary>
    public long Result;
    public string Description;

    public abstract void Execute();
    public abstract bool IsSynchronousCall();
}




public abstract class SynchronousUpdateOperation : UpdateOperation
{
    protected abstract void Do();

    public sealed override bool IsSynchronousCall()
    {
        return true;
    }

    public sealed override void Execute()
    {
        Do();
    }
}




// An asynchronous operation means it can start a new thread and do the operation by itself,
// a UpdateOperationFinish event will be raised on finish
public abstract class AsynchronousUpdateOperation : UpdateOperation
{
    public delegate void UpdateOperationFinishHandler(object sender, UpdateOperationFinishEventArgs args);
    
    public class UpdateOperationFinishEventArgs : EventArgs
    {
        public UpdateOperationFinishEventArgs()
        { }
    }

    
    private Thread m_thread;

    private DateTime m_startTime;

    private DateTime m_endTime;

    private event UpdateOperationFinishHandler UpdateOperationFinish;

    public abstract bool Prepare();

    protected abstract void Do();
    

    public sealed override bool IsSynchronousCall()
    {
        return false;
    }

    public sealed override void Execute()
    {
        // Returns as soon as the thread starts; Result and Description keep the values set before
        // Execute until Do assigns new ones.
        m_thread = new Thread(new ThreadStart(DoAndNotify));
        m_thread.Start();
    }

    private void DoAndNotify()
    {
        m_startTime = DateTime.Now;
        try
        {
            Do();
        }
        catch (Exception ex)
        {
            // An exception from Do is logged and the finish event is still raised, so a failed
            // operation still leaves the running list.
            LogManager.Instance.GetLogger().Error(ex.ToString());
        }
        m_endTime = DateTime.Now;
        if(UpdateOperationFinish != null)
        {
            UpdateOperationFinish(this, new UpdateOperationFinishEventArgs());
        }
    }

    public DateTime StartTime
    {
        get{ return m_startTime;}
    }

    public DateTime EndTime
    {
        get{ return m_endTime;}
    }

    /// <summary>
    /// Does nothing before Execute has created the thread.
    /// </summary>
    public virtual void Stop()
    {
        if(m_thread != null)
        {
            m_thread.Abort();
        }
    }

    public event UpdateOperationFinishHandler UpdateOperationFinishEvent
    {
	    add{UpdateOperationFinish += value;}
	    remove{UpdateOperationFinish -= value;}
    }
}
