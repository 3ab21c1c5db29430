/// <summary>
/// Lets a client component stop the agent from serving requests while it replaces the client,
/// and lets it serve them again afterwards.
/// </summary>
public interface IServiceController
{
    void DenyServiceRequests();

    void AllowServiceRequests();
}
