/// <summary>
/// Values that represent the kinds of client component.
/// </summary>
public enum ClientComponentType
{
    /// <summary>
    /// The client application.
    /// </summary>
    B1Client,

    /// <summary>
    /// An add-on of the client application.
    /// </summary>
    B1Addon
}
