namespace DraleRel.Models.SetupSpesificModels;

/// <summary>
/// One entry of the ScreensLocation setting: which screen to open, and where.
/// </summary>
public class ScreenAndPositionModel
{
    public ScreenTypes ScreenType { get; set; }
    public bool IsActive { get; set; }
    public Point ScreenLocation { get; set; }
    public Size ScreenSize { get; set; }
    public FormWindowState ScreenWindowState { get; set; }
    public int DeviceIndex { get; set; }
}
