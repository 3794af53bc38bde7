namespace DraleRel.Models.DTOs;

/// <summary>
/// A POS order line joined with its article, rule and stage counts (OrderlineRepository).
/// </summary>
public class OrderlineDTO
{
    public int OrderID { get; set; }
    public int OrderlineID { get; set; }
    public decimal Count { get; set; }
    public string Description { get; set; } = string.Empty;
    public string Info { get; set; } = string.Empty;
    public byte[] RowVersion { get; set; } = Array.Empty<byte>();
    public int ArticleID { get; set; }
    public int? ReceivedCount { get; set; }
    public int? InMakingCount { get; set; }
    public int? AwaitingCount { get; set; }
    public int? CompletedCount { get; set; }
    public int? ClaimedCount { get; set; }
    public int? CanceledCount { get; set; }
    public DateTime? ReceivedTimestamp { get; set; }
    public DateTime? CompletedTimestamp { get; set; }
    public DateTime? ClaimedTimestamp { get; set; }
    public int? OrderlineRuleID { get; set; }
    public string OrderlineRuleName { get; set; } = string.Empty;
    public string ArticleNo { get; set; } = string.Empty;
}

/// <summary>
/// A row of the POS table OrderlineRules.
/// </summary>
public class OrderlineRuleDTO
{
    public int OrderLineRuleID { get; set; }
    public string Name { get; set; } = string.Empty;
    public int SortOrder { get; set; }
}
