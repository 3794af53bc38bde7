using DraleRel.Handlers;

namespace DraleRel;

internal static class Program
{
    /// <summary>
    /// Windows Forms needs a single-threaded apartment for COM-based features such as the clipboard
    /// and common dialogs.
    /// </summary>
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        // Must run before any window is created, or it throws InvalidOperationException.
        Application.SetCompatibleTextRenderingDefault(false);
        ScreenSetupHandler.ScreenListDeAndSerialize(false);
        Application.Run(new AppContext());
    }
}
