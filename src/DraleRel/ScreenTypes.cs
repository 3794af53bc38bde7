namespace DraleRel;

/// <summary>
/// Role a running instance plays; values start at 1, so zero matches no screen type.
/// </summary>
public enum ScreenTypes
{
    /// <summary>
    /// Denne brukes til å opprette en TCP kobling simulert av TcpIClient (Transmission Control Protocol)
    /// </summary>
    KitchenScreen = 1,
    /// <summary>
    /// Denne brukes til å opprette en TCP kobling simulert av TcpIClient (Transmission Control Protocol)
    /// </summary>
    WaiterScreen = 2,
    /// <summary>
    /// Denne brukes til å opprette en TCP kobling simulert av TcpIClient (Transmission Control Protocol)
    /// </summary>
    CustomerDisplayScreen = 3,
    /// <summary>
    /// The office role, listed apart from the three TCP-connected display screens.
    /// </summary>
    Backoffice = 4
}
