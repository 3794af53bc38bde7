using System.ComponentModel;
using System.Data;
using DraleRel.DBUtilities;
using DraleRel.Extentions;
using DraleRel.Handlers;
using DraleRel.Models.DTOs;
using DraleRel.Models.OrderlineRules;
using DraleRel.Repositories.Orders;
using Microsoft.Data.SqlClient;

namespace DraleRel.Services.Orders;

/// <summary>
/// Reads the open POS orders with their lines, and patches them into the displayed order list.
/// </summary>
public class OrderService
{
    private readonly OrderlineRepository _orderlineRepository = new();

    public List<OrderModel> GetOrdersFromDb()
    {
        var orders = new List<OrderModel>();
        using (var connection = new SqlConnection(DBConnections.GetConString()))
        {
            connection.Open();
            // Orders the kitchen has finished with are not read again: cancelled ones, and claimed
            // ones of the order types that RemoveOrders takes away once claimed (1 and 3).
            using var command = new SqlCommand(
                "SELECT o.OrderID, o.OrderRef, o.OrderType, o.DeliveryPhone, s.Status, s.Notified, s.ActionTimeStamp " +
                "FROM Orders o LEFT JOIN zKitchenAppOrdersStatus s ON s.OrderRef = o.OrderID " +
                "WHERE o.Closed = @Closed AND (s.Status IS NULL OR s.Status < @Claimed " +
                "OR (s.Status = @Claimed AND o.OrderType <> @RemovedWhenClaimed1 AND o.OrderType <> @RemovedWhenClaimed3))", connection);
            command.Parameters.Add("@Closed", SqlDbType.Bit).Value = false;
            command.Parameters.Add("@Claimed", SqlDbType.Int).Value = OrderOrderlineStatus.Claimed;
            command.Parameters.Add("@RemovedWhenClaimed1", SqlDbType.Int).Value = 1;
            command.Parameters.Add("@RemovedWhenClaimed3", SqlDbType.Int).Value = 3;
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                var status = reader.IsDBNull(4) ? OrderOrderlineStatus.Received : (OrderOrderlineStatus)reader.GetInt32(4);
                var notified = !reader.IsDBNull(5) && reader.GetBoolean(5);
                orders.Add(new OrderModel
                {
                    OrderID = reader.GetInt32(0),
                    OrderRef = reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                    OrderType = reader.GetInt32(2),
                    DeliveryPhone = reader.IsDBNull(3) ? null : reader.GetString(3),
                    Status = status,
                    NotifiedFinishedOrder = notified,
                    LastRead = (status, notified),
                    CompletedTimeStamp = status == OrderOrderlineStatus.Completed && !reader.IsDBNull(6) ? reader.GetDateTime(6) : default,
                });
            }
        }

        var orderlines = _orderlineRepository.GetOrderlinesByOrderIds(orders.Select(x => x.OrderID).ToList());
        foreach (var order in orders)
        {
            order.Orderlines.AddRange(orderlines.Where(x => x.OrderID == order.OrderID).SelectMany(ToOrderlines));
            // The current course is the first one with unfinished lines; lines of no course are
            // always current.
            var open = order.Orderlines.Where(x => x.Status < OrderOrderlineStatus.Completed).Select(x => x.OrderlineRuleset.Priority).ToList();
            order.CurrentStep = open.Count > 0 ? open.Min() : Priority.Other;
            order.ActiveOrderlineRule = order.Orderlines.Where(x => x.OrderlineRuleset.Priority <= order.CurrentStep)
                .Select(x => x.OrderlineRuleId).DefaultIfEmpty().Max();
        }
        return orders.Where(x => x.Orderlines.Count > 0).ToList();
    }

    /// <summary>
    /// One model per stage that holds a count; what the POS counts beyond the recorded stages is
    /// newly received.
    /// </summary>
    private static IEnumerable<OrderlineModel> ToOrderlines(OrderlineDTO dto)
    {
        var rule = GlobalVariables.OrderlineRules.FirstOrDefault(x => x.ID == dto.OrderlineRuleID)
                   ?? new OrderlineRuleModel { ID = dto.OrderlineRuleID ?? 0, Name = dto.OrderlineRuleName, Priority = Priority.Other };
        // Lines of a rule that the saved rule settings leave out are not shown.
        if (!rule.Include) yield break;
        var stages = new Dictionary<OrderOrderlineStatus, decimal>
        {
            [OrderOrderlineStatus.Received] = dto.ReceivedCount ?? 0,
            [OrderOrderlineStatus.InMaking] = dto.InMakingCount ?? 0,
            [OrderOrderlineStatus.Awaiting] = dto.AwaitingCount ?? 0,
            [OrderOrderlineStatus.Completed] = dto.CompletedCount ?? 0,
            [OrderOrderlineStatus.Claimed] = dto.ClaimedCount ?? 0,
            [OrderOrderlineStatus.Canceled] = dto.CanceledCount ?? 0,
        };
        stages[OrderOrderlineStatus.Received] += dto.Count - stages.Values.Sum();

        foreach (var (status, count) in stages.Where(x => x.Value > 0))
        {
            yield return new OrderlineModel
            {
                OrderID = dto.OrderID,
                OrderlineID = dto.OrderlineID,
                Status = status,
                Count = count,
                CountCompleted = status >= OrderOrderlineStatus.Completed ? count : 0,
                Description = dto.Description,
                ArticleNo = dto.ArticleNo,
                Alternatives = dto.Info.Split('\n').Select(x => x.Trim()).Where(x => x.Length > 0).ToList(),
                RowVersion = dto.RowVersion,
                OrderlineRuleset = rule,
                OrderlineReceivedTimeStamp = dto.ReceivedTimestamp ?? DateTime.Now,
                OrderlineCompletedTimeStamp = status == OrderOrderlineStatus.Completed ? dto.CompletedTimestamp : null,
                OrderlineClaimedTimeStamp = dto.ClaimedTimestamp,
            };
        }
    }

    /// <summary>
    /// New orders join the list on the UI thread with their lines merged in; known orders get their
    /// lines merged, and their status, notice and completion time once a station has changed them
    /// since the last read; orders gone from the POS are cancelled, and RemoveOrders takes them away,
    /// but for one the last read found claimed (a table order), which leaves at once.
    /// </summary>
    public void PatchOrders(List<OrderModel> dbOrders, BindingList<OrderModel> orderList, SynchronizationContext? uiContext)
    {
        foreach (var dbOrder in dbOrders)
        {
            var order = orderList.FirstOrDefault(x => x.OrderID == dbOrder.OrderID);
            if (order == null)
            {
                var orderlines = dbOrder.Orderlines;
                dbOrder.Orderlines = new BindingList<OrderlineModel>();
                KitchenComHandler.UpdateOrderlines(orderlines, dbOrder.Orderlines);
                uiContext!.Send(_ => orderList.Add(dbOrder), null);
                DBQueries.OrderStatusRecord(dbOrder);
                continue;
            }
            order.CurrentStep = dbOrder.CurrentStep;
            order.ActiveOrderlineRule = dbOrder.ActiveOrderlineRule;
            KitchenComHandler.UpdateOrderlines(dbOrder.Orderlines, order.Orderlines);
            // A row that still holds what the last read found brings nothing new, so a change this
            // station has made and not yet written stays.
            if (dbOrder.LastRead != order.LastRead)
            {
                order.LastRead = dbOrder.LastRead;
                order.NotifiedFinishedOrder = dbOrder.NotifiedFinishedOrder;
                order.CompletedTimeStamp = dbOrder.CompletedTimeStamp;
                uiContext!.Send(_ => order.Status = dbOrder.Status, null);
            }
        }

        foreach (var gone in orderList.Where(x => dbOrders.All(y => y.OrderID != x.OrderID)).ToList())
        {
            if (gone.LastRead.Status == OrderOrderlineStatus.Claimed)
                uiContext!.Send(_ => orderList.Remove(gone), null);
            else
                uiContext!.Send(_ => gone.Status = OrderOrderlineStatus.Canceled, null);
        }
    }
}
