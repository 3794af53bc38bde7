namespace DraleRel.Handlers;

public class ConnectionStatusHandler
{
    /// <summary>
    /// A plain flag with no change event, so readers see a new value only when they read it again.
    /// </summary>
    public bool IsOnline { get; set; }
}
