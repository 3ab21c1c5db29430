using System.IO;
using System.IO.Pipes;

/// <summary>
/// The server end of a named pipe that serves one client connection at a time.
/// </summary>
public class NamedPipeStream : Stream
{
    /// <summary>
    /// Which way data flows on the pipe.
    /// </summary>
    public enum ServerMode
    {
        Bidirectional
    }

    private NamedPipeServerStream m_pipe;

    // Set once a read meets the end of the client's data.
    private bool m_endOfData;

    private NamedPipeStream(NamedPipeServerStream pipe)
    {
        m_pipe = pipe;
    }

    /// <summary>
    /// Creates one server instance of the pipe; several instances of one name may listen at once.
    /// </summary>
    public static NamedPipeStream CreateWithAuthenticationEnabled(string name, ServerMode mode)
    {
        return new NamedPipeStream(new NamedPipeServerStream(name, PipeDirection.InOut,
            NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte));
    }

    /// <summary>
    /// Waits until a client connects.
    /// </summary>
    public void Listen()
    {
        m_pipe.WaitForConnection();
        m_endOfData = false;
    }

    public bool IsConnected
    {
        get { return m_pipe.IsConnected && !m_endOfData; }
    }

    /// <summary>
    /// True until a read has met the end of the client's data.
    /// </summary>
    public bool DataAvailable
    {
        get { return !m_endOfData; }
    }

    /// <summary>
    /// Ends the connection and frees the pipe.
    /// </summary>
    public void Disconnect()
    {
        try
        {
            if (m_pipe.IsConnected)
            {
                m_pipe.Disconnect();
            }
        }
        finally
        {
            m_pipe.Dispose();
        }
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        int read = m_pipe.Read(buffer, offset, count);
        if (read == 0)
        {
            m_endOfData = true;
        }
        return read;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        m_pipe.Write(buffer, offset, count);
    }

    public override void Flush()
    {
        m_pipe.Flush();
    }

    public override bool CanRead
    {
        get { return m_pipe.CanRead; }
    }

    public override bool CanSeek
    {
        get { return false; }
    }

    public override bool CanWrite
    {
        get { return m_pipe.CanWrite; }
    }

    public override long Length
    {
        get { throw new System.NotSupportedException(); }
    }

    public override long Position
    {
        get { throw new System.NotSupportedException(); }
        set { throw new System.NotSupportedException(); }
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        throw new System.NotSupportedException();
    }

    public override void SetLength(long value)
    {
        throw new System.NotSupportedException();
    }
}
