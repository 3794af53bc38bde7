/*
 * Loads the order lines that belong to a set of order ids from SQL Server and maps each row to an
 * OrderlineDTO. Article, main group, rule and kitchen status rows are joined in the same query. A
 * new connection is opened for each call and closed when the method returns. The IN list is built
 * from numbered parameters, so the ids never enter the SQL text.
 */
using Microsoft.Data.SqlClient;
using DraleRel.DBUtilities;
using DraleRel.Models.DTOs;
using System.Text;

namespace DraleRel.Repositories.Orders;

public class OrderlineRepository
{
    //HÄMTA ORDERRADER FÖR EN VISS ORDER
    public List<OrderlineDTO> GetOrderlinesByOrderIds(List<int> orderIds)
    {
        // A null or empty list returns an empty result without opening a connection, and it also
        // avoids building an empty "IN ()", which SQL Server rejects.
        if (orderIds == null || orderIds.Count == 0)
        {
            return new List<OrderlineDTO>();
        }

        var itemsList = new List<OrderlineDTO>();

        using (SqlConnection conn = new SqlConnection(DBConnections.GetConString()))
        {
            conn.Open();

            //GÖR QRY DYNAMISK OCH SÄKER
            StringBuilder sql = new StringBuilder(@"
            SELECT 
                o.OrderID, o.OrderlineID, o.Count, o.Description, o.Info, o.RowVersion,
                a.ArticleID, s.ReceivedCount, s.InMakingCount, s.AwaitingCount,
                s.CompletedCount, s.ClaimedCount, s.CanceledCount,
                s.ReceivedTimestamp, s.CompletedTimestamp, s.ClaimedTimestamp,
                r.OrderLineRuleID, r.Name, a.ArticleNo
            FROM OrderLines o
            LEFT JOIN Articles a ON o.ArticleID = a.ArticleID
            LEFT JOIN MainGroups m ON m.MainGroupID = a.MainGroupID
            LEFT JOIN OrderlineRules r ON r.OrderLineRuleID = o.OrderLineRuleID
            LEFT JOIN zKitchenAppOrderlinesStatus s ON s.OrderlineRef = o.OrderlineID
            WHERE ");

            //LÄGG TILL SÄKRA PARAMETRAR
            var paramNames = orderIds.Select((id, i) => $"@id{i}").ToList();
            // Each id gets its own numbered placeholder, so the ids [5, 9] give "o.OrderID IN
            // (@id0,@id1)".
            sql.Append($"o.OrderID IN ({string.Join(",", paramNames)}) ");
            // The article's own printer type is used unless it is 0, in which case the main
            // group's type applies. An article with type 0 in a group with type 6 resolves to 6
            // and is excluded. A NULL result is also dropped, because NOT IN is never true for
            // NULL.
            sql.Append("AND IIF(a.PickingListPrinterType = 0, m.PickingListPrinterType, a.PickingListPrinterType) NOT IN (1, 6)");

            using (SqlCommand cmd = new SqlCommand(sql.ToString(), conn))
            {
                for (int i = 0; i < orderIds.Count; i++)
                {
                    // Names and ids share the index i, so @id1 is bound to orderIds[1].
                    cmd.Parameters.AddWithValue(paramNames[i], orderIds[i]);
                }

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The reader ordinals follow the SELECT list position by position, so a
                        // column added or moved there must be changed here as well. A missing rule
                        // name becomes "Annet" and a missing article number becomes "No Name".
                        itemsList.Add(new OrderlineDTO
                        {
                            OrderID = reader.GetInt32(0),
                            OrderlineID = reader.GetInt32(1),
                            Count = reader.GetDecimal(2),
                            Description = reader.GetString(3),
                            Info = reader.IsDBNull(4) ? string.Empty : reader.GetString(4),
                            RowVersion = (byte[])reader.GetValue(5),
                            ArticleID = reader.GetInt32(6),
                            ReceivedCount = reader.IsDBNull(7) ? null : reader.GetInt32(7),
                            InMakingCount = reader.IsDBNull(8) ? null : reader.GetInt32(8),
                            AwaitingCount = reader.IsDBNull(9) ? null : reader.GetInt32(9),
                            CompletedCount = reader.IsDBNull(10) ? null : reader.GetInt32(10),
                            ClaimedCount = reader.IsDBNull(11) ? null : reader.GetInt32(11),
                            CanceledCount = reader.IsDBNull(12) ? null : reader.GetInt32(12),
                            ReceivedTimestamp = reader.IsDBNull(13) ? null : reader.GetDateTime(13),
                            CompletedTimestamp = reader.IsDBNull(14) ? null : reader.GetDateTime(14),
                            ClaimedTimestamp = reader.IsDBNull(15) ? null : reader.GetDateTime(15),
                            OrderlineRuleID = reader.IsDBNull(16) ? null : reader.GetInt32(16),
                            OrderlineRuleName = reader.IsDBNull(17) ? "Annet" : reader.GetString(17),
                            ArticleNo = reader.IsDBNull(18) ? "No Name" : reader.GetString(18),
                        });
                    }
                }
            }
        }

        // Lines from every requested order come back in one flat list. With no ORDER BY their
        // order is unspecified, so callers group them by OrderID.
        return itemsList;
    }
}
