/*
 * Reads every row of the OrderlineRules table into DTOs and writes one rule's sort order back.
 * Each call opens and closes its own connection from the configured connection string.
 */
using DraleRel.DBUtilities;
using DraleRel.Models.DTOs;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;

namespace DraleRel.Repositories.Orders;

public class OrderlineRuleRepository
{
    private readonly ILogger<OrderlineRuleRepository> _logger;

    public OrderlineRuleRepository(ILogger<OrderlineRuleRepository> logger)
    {
        _logger = logger;
    }

    public List<OrderlineRuleDTO> GetOrderlineRules()
    {
        var rules = new List<OrderlineRuleDTO>();
        try
        {
            using var connection = new SqlConnection(DBConnections.GetConString());
            connection.Open();
            using var command = new SqlCommand("SELECT OrderLineRuleID, Name, SortOrder FROM OrderlineRules", connection);
            using var reader = command.ExecuteReader();
            // A null name becomes an empty string and a null sort order becomes 0. The ID is read
            // without a null check, so a null ID throws and the catch below handles it.
            while (reader.Read())
            {
                rules.Add(new OrderlineRuleDTO
                {
                    OrderLineRuleID = reader.GetInt32(0),
                    Name = reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                    SortOrder = reader.IsDBNull(2) ? 0 : reader.GetInt32(2),
                });
            }
        }
        catch (Exception ex)
        {
            // Any failure, from opening the connection to reading a row, is logged and not
            // rethrown. The caller then gets the rules read before it, or an empty list.
            _logger.LogError(ex, "Failed to fetch orderline rules.");
        }
        return rules;
    }

    public void UpdateSortOrder(int ruleId, int sortOrder)
    {
        using var connection = new SqlConnection(DBConnections.GetConString());
        connection.Open();
        // Errors here reach the caller, unlike in the read. An ID that matches no row updates
        // nothing and raises no error.
        using var command = new SqlCommand("UPDATE OrderlineRules SET SortOrder = @SortOrder WHERE OrderLineRuleID = @ID", connection);
        command.Parameters.Add("@SortOrder", System.Data.SqlDbType.Int).Value = sortOrder;
        command.Parameters.Add("@ID", System.Data.SqlDbType.Int).Value = ruleId;
        command.ExecuteNonQuery();
    }
}
