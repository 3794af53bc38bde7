/*
 * Upserts one order's kitchen status into zKitchenAppOrdersStatus. An UPDATE is tried first, and
 * only if it touches no row does an INSERT add the order, and only when no row for it exists yet.
 * The stored description is the OrderOrderlineStatus name for the numeric status, and every write
 * stamps the local time. Errors are logged and not rethrown.
 */
using Microsoft.Extensions.Logging;
using DraleRel.DbContext;
using DraleRel.Models.Orders;
using DraleRel.Repositories;

namespace DraleRel.Repositories.OrderStatus
{
    public class OrderStatusRepository
    {
        private readonly DatabaseContext _databaseContext;
        private readonly ILogger<OrderStatusRepository> _logger;

        public OrderStatusRepository(DatabaseContext databaseContext, ILogger<OrderStatusRepository> logger)
        {
            _databaseContext = databaseContext;
            _logger = logger;
        }

        public async Task UpdateOrderStatusAsync(OrderModel order)
        {
            try
            {
                using (var connection = _databaseContext.GetConnection())
                {
                    await connection.OpenAsync();

                    // The UPDATE matches only when something changed: Notified going from 0 to 1,
                    // or a different Status or ActiveOrderlineRule. For example, a stored row with
                    // Status 2, rule 1 and Notified 1 and an order with the same values affects no
                    // rows. A false Notified on the order never clears a stored 1 unless status or
                    // rule also changed.
                    string sql = "BEGIN TRANSACTION " +
                        "UPDATE zKitchenAppOrdersStatus " +
                        "SET Status = @Status, StatusDescription = @StatusDescription, ActiveOrderlineRule = @ActiveOrderlineRule, Notified = @Notified, ActionTimeStamp = @ActionTimeStamp " +
                        "WHERE OrderRef = @OrderRef AND ((Notified = 0 AND @Notified = 1) OR (Status <> @Status OR ActiveOrderlineRule <> @ActiveOrderlineRule)) " +
                        "COMMIT";

                    using (var command = new Microsoft.Data.SqlClient.SqlCommand(sql, connection))
                    {
                        command.Parameters.Add("@OrderRef", System.Data.SqlDbType.Int).Value = order.OrderID;
                        command.Parameters.Add("@Status", System.Data.SqlDbType.Int).Value = order.Status;
                        command.Parameters.Add("@StatusDescription", System.Data.SqlDbType.VarChar).Value = Enum.GetName(typeof(OrderOrderlineStatus), order.Status);
                        command.Parameters.Add("@ActiveOrderlineRule", System.Data.SqlDbType.Int).Value = order.ActiveOrderlineRule;
                        command.Parameters.Add("@Notified", System.Data.SqlDbType.Bit).Value = order.NotifiedFinishedOrder;
                        command.Parameters.Add("@ActionTimeStamp", System.Data.SqlDbType.DateTime).Value = DateTime.Now;

                        int rowsAffected = command.ExecuteNonQuery();

                        // Zero rows means either no row exists or the row is unchanged; the
                        // INSERT's NOT EXISTS guard keeps the second case from adding a duplicate.
                        if (rowsAffected > 0) return;

                        sql = "BEGIN TRANSACTION " +
                            "INSERT INTO zKitchenAppOrdersStatus(OrderRef, Status, StatusDescription, ActiveOrderlineRule, Notified, ActionTimestamp) " +
                            "SELECT @OrderRef, @Status, @StatusDescription, @ActiveOrderlineRule, @Notified, @ActionTimeStamp WHERE NOT EXISTS(SELECT * FROM zKitchenAppOrdersStatus WHERE OrderRef = @OrderRef) " +
                            "COMMIT";

                        // The same command and its parameters are reused, so the INSERT sees the
                        // values bound above.
                        command.CommandText = sql;
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to update order status (OrderStatusRepository)");
            }
        }
    }
}
