using DraleRel.Models.DTOs;
using DraleRel.Models.OrderlineRules;

namespace DraleRel.Models.Mappers;

public static class OrderlineRuleMapper
{
    /// <summary>
    /// Sort orders 1 to 4 are the courses First to Forth; any other rule is Other.
    /// </summary>
    public static OrderlineRuleModel MapToModel(OrderlineRuleDTO dto) => new()
    {
        ID = dto.OrderLineRuleID,
        Name = dto.Name,
        SortOrder = dto.SortOrder,
        Priority = dto.SortOrder is >= (int)Priority.First and <= (int)Priority.Forth ? (Priority)dto.SortOrder : Priority.Other,
        KitchenEstimatedTime = 15,
    };
}
