using DraleRel.Loggers;
using DraleRel.Models.OrderlineRules;
using DraleRel.Repositories.Orders;
using DraleRel.Services.Orders;

namespace DraleRel;

public static class GlobalVariables
{
    public static string FileDirectory { get; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DraleRel");

    public static string LicenseNo { get; set; } = string.Empty;
    /// <summary>
    /// The settings encryption key is derived from this value, so changing it makes encrypted
    /// settings already stored unreadable.
    /// </summary>
    public static string ProductKey { get; } = "DraleRel";

    /// <summary>
    /// True sorts the lines of a course by ascending article number, false by descending.
    /// </summary>
    public static bool OlSortingOrder { get; set; } = true;

    /// <summary>
    /// Empty until InitOrderlineRules runs.
    /// </summary>
    public static List<OrderlineRuleModel> OrderlineRules { get; set; } = new();

    /// <summary>
    /// Minutes since a line was completed, and the stage it has reached from then on.
    /// </summary>
    public static Dictionary<int, ActionRequired> ActionStages { get; } = new()
    {
        { 0, ActionRequired.Stage0 },
        { 5, ActionRequired.Stage1 },
        { 10, ActionRequired.Stage2 },
        { 15, ActionRequired.Stage3 },
    };

    /// <summary>
    /// Stage0 has no entry, so lines at that stage keep the caller's fallback colour.
    /// </summary>
    public static Dictionary<ActionRequired, Color> ActionStageColors { get; } = new()
    {
        { ActionRequired.Stage1, Color.Khaki },
        { ActionRequired.Stage2, Color.Orange },
        { ActionRequired.Stage3, Color.IndianRed },
    };

    public static Color BongColor { get; } = Color.WhiteSmoke;
    public static Color Active { get; } = Color.LightSkyBlue;
    public static Color Inactive { get; } = Color.LightGreen;
    public static Color WatingStatusColor { get; } = Color.Plum;
    public static Color ClaimedForDeliveryStatusColor { get; } = Color.DarkGray;
    public static Color ErrorStatusColor { get; } = Color.Tomato;
    public static Color OrderInfoColor { get; } = Color.LightYellow;
    public static Color OrderlineHeaderColor { get; } = Color.Gainsboro;

    public static void InitOrderlineRules()
    {
        var service = new OrderlineRuleService(new OrderlineRuleRepository(new FileLogger<OrderlineRuleRepository>()), new FileLogger<OrderlineRuleService>());
        // The whole list is replaced with whatever the service returns.
        OrderlineRules = service.GetOrderlineRules();
    }

    /// <summary>
    /// The setting is read once; a later change to it needs another call.
    /// </summary>
    public static void InitSortingOrder() => OlSortingOrder = Properties.Settings.Default.OlSortingOrder;
}
