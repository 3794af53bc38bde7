namespace DraleRel.Models.OrderlineRules;

/// <summary>
/// A course rule: its lines are grouped under it by Priority and timed by its estimates (minutes).
/// </summary>
public class OrderlineRuleModel
{
    public int ID { get; set; }
    public string Name { get; set; } = string.Empty;
    public Priority Priority { get; set; } = Priority.Other;
    public bool Include { get; set; } = true;
    public int SortOrder { get; set; }
    public int KitchenEstimatedTime { get; set; }
    public int WaiterEstimatedTime { get; set; }
}

/// <summary>
/// The part of a rule saved locally in the OrderlineRuleSettings setting.
/// </summary>
public class OrderlineRuleSettingsModel
{
    public int ID { get; set; }
    public bool Include { get; set; }
    public int SortOrder { get; set; }
    public int KitchenTime { get; set; }
    public int WaiterTime { get; set; }
}
