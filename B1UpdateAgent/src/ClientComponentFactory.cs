using System.Collections.Generic;

/// <summary>
/// Creates the client components, each with the agent's service controller.
/// </summary>
public class ClientComponentFactory
{
    private IServiceController m_serviceController;

    public ClientComponentFactory(IServiceController serviceController)
    {
        m_serviceController = serviceController;
    }

    /// <summary>
    /// Returns the client application and its add-ons.
    /// </summary>
    public List<ClientComponent> CreateClientComponents()
    {
        List<ClientComponent> components = new List<ClientComponent>();
        components.Add(new B1Client(m_serviceController));
        components.Add(new B1Addon(m_serviceController));
        return components;
    }
}
