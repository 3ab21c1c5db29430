using System.Collections.Generic;

/// <summary>
/// Holds the client components that the update operations work on.
/// </summary>
public class ClientComponentCenter
{
    private List<ClientComponent> m_components;

    public List<ClientComponent> Components
    {
        get { return m_components; }
        set { m_components = value; }
    }
}
