/// <summary>
/// Values that represent severity. The values might for example be used in
/// logging systems.
/// </summary>
public enum Severity
{
    /// <summary>
    /// All.
    /// </summary>
    All = 0,

    /// <summary>
    /// Debug.
    /// </summary>
    Debug = 1,

    /// <summary>
    /// Information.
    /// </summary>
    Info = 2,

    /// <summary>
    /// Warning.
    /// </summary>
    Warning = 3,

    /// <summary>
    /// Error.
    /// </summary>
    Error = 4,

    /// <summary>
    /// Fatal.
    /// </summary>
    Fatal = 5
}
