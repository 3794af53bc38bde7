/*
 * Keeps per-orderline status counts in zKitchenAppOrderlinesStatus in step with an orderline's
 * move from one status to another. UpdateOrderlineStatusAsync first tries an UPDATE that shifts
 * the line's count between the status columns named by SqlNameDictionary, and falls back to an
 * INSERT that creates the row when no row is affected. Failures are logged and swallowed, so
 * callers never see an exception.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using DraleRel.DbContext;
using DraleRel.Models.Orders;
using System.Data;
using System.Text;
namespace DraleRel.Repositories.OrderStatus
{
    public class OrderlineStatusRepository
    {
        private readonly DatabaseContext _databaseContext;
        private readonly ILogger<OrderlineStatusRepository> _logger;

        public OrderlineStatusRepository(DatabaseContext databaseContext, ILogger<OrderlineStatusRepository> logger)
        { 
            _databaseContext = databaseContext; 
            _logger = logger; 
        }

        /// <summary>
        /// ol.Status is the new status, fromStatus the old one, and ol.Count the amount moved
        /// between their columns.
        /// </summary>
        public async Task UpdateOrderlineStatusAsync(OrderlineModel ol, OrderOrderlineStatus fromStatus)
        {
            if (ol.OrderlineID == 0 || ol.Status == fromStatus)
                return;

            try
            {
                using var connection = _databaseContext.GetConnection();
                await connection.OpenAsync();

                //extra check to reduce data corruption
                if (ol.Status == OrderOrderlineStatus.Canceled)
                {
                    // A cancellation is recorded only once the orderline is gone from OrderLines;
                    // while its row exists the counts stay as they are.
                    var countCommand = new SqlCommand("SELECT COUNT(1) FROM OrderLines WHERE OrderlineID = @OrderlineID", connection);
                    countCommand.Parameters.Add("@OrderlineID", SqlDbType.Int).Value = ol.OrderlineID;
                    int count = (int)countCommand.ExecuteScalar();

                    if (count > 0) //means orderline still exists
                        return;
                }

                // For Received to InMaking with Count 2 this builds "SET InMakingCount =
                // InMakingCount + @count, ReceivedCount = ReceivedCount - @count WHERE
                // OrderlineRef = @OrderlineRef AND ReceivedCount - @count >= 0". A status missing
                // from the dictionary, such as None as the new status, throws here and is logged.
                var sb = new StringBuilder("BEGIN TRANSACTION UPDATE zKitchenAppOrderlinesStatus SET " + SqlNameDictionary[ol.Status] + " = ");

                if (fromStatus != OrderOrderlineStatus.None)
                {
                    sb.Append($"{SqlNameDictionary[ol.Status]} + @count, {SqlNameDictionary[fromStatus]} = {SqlNameDictionary[fromStatus]} - @count ");
                }
                else
                {
                    // With no previous status the new column is set to the count outright rather
                    // than added to.
                    sb.Append("@count ");
                }

                // Completion is stamped only when crossing into Completed from a status ordered
                // before it.
                if (fromStatus < OrderOrderlineStatus.Completed && ol.Status == OrderOrderlineStatus.Completed)
                    sb.Append(", CompletedTimestamp = @timeStamp ");

                if (ol.Status == OrderOrderlineStatus.Claimed)
                    sb.Append(", ClaimedTimestamp = @timeStamp ");

                sb.Append("WHERE OrderlineRef = @OrderlineRef ");

                //edge case to prevent going below 0
                if (fromStatus != OrderOrderlineStatus.None)
                {
                    // If the old column holds less than the count, no row matches, zero rows are
                    // reported and control falls through to the INSERT.
                    sb.Append($"AND {SqlNameDictionary[fromStatus]} - @count >= 0 ");
                }

                sb.Append("COMMIT");

                using var command = new SqlCommand(sb.ToString(), connection);

                command.Parameters.Add("@OrderlineRef", SqlDbType.Int).Value = ol.OrderlineID;
                // @timeStamp is always bound but read only when a timestamp column was appended.
                command.Parameters.Add("@timeStamp", SqlDbType.DateTime).Value = ol.Status < OrderOrderlineStatus.Completed ? DBNull.Value : DateTime.Now;
                command.Parameters.Add("@count", SqlDbType.Int).Value = (int)ol.Count;

                if (command.ExecuteNonQuery() > 0)
                    return;

                sb.Clear();

                sb.Append("BEGIN TRANSACTION INSERT INTO zKitchenAppOrderlinesStatus (OrderlineRef, ReceivedCount, InMakingCount, AwaitingCount, CompletedCount, ClaimedCount, CanceledCount, ReceivedTimestamp) ");
                sb.Append("SELECT @OrderlineRef, @Received, @InMaking, @Awaiting, @Completed, @Claimed, @Canceled, GETDATE() ");
                // NOT EXISTS prevents a second row for the same OrderlineRef, so when the UPDATE
                // missed only because of the below-zero guard this INSERT adds nothing.
                sb.Append("WHERE NOT EXISTS(SELECT * FROM zKitchenAppOrderlinesStatus WHERE OrderlineRef = @OrderlineRef) COMMIT");

                command.CommandText = sb.ToString();
                command.Parameters.Clear();
                command.Parameters.Add("@OrderlineRef", SqlDbType.Int).Value = ol.OrderlineID;
                // Only Received or InMaking seed a count on a new row; any other status creates a
                // row of zeros with just the receive time.
                command.Parameters.Add("@Received", SqlDbType.Int).Value = ol.Status == OrderOrderlineStatus.Received ? (int)Math.Abs(ol.Count) : 0;
                command.Parameters.Add("@InMaking", SqlDbType.Int).Value = ol.Status == OrderOrderlineStatus.InMaking ? (int)Math.Abs(ol.Count) : 0;
                command.Parameters.Add("@Awaiting", SqlDbType.Int).Value = 0;
                command.Parameters.Add("@Completed", SqlDbType.Int).Value = 0;
                command.Parameters.Add("@Claimed", SqlDbType.Int).Value = 0;
                command.Parameters.Add("@Canceled", SqlDbType.Int).Value = 0;

                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to update orderline status (OrderlineStatusRepository)");
            }
        }

        /// <summary>
        /// Column names are pasted into the SQL text, while all values go through parameters.
        /// </summary>
        private static readonly Dictionary<OrderOrderlineStatus, string> SqlNameDictionary = new()
        {
            { OrderOrderlineStatus.Received, "ReceivedCount" },
            { OrderOrderlineStatus.InMaking, "InMakingCount" },
            { OrderOrderlineStatus.Awaiting, "AwaitingCount" },
            { OrderOrderlineStatus.Completed, "CompletedCount" },
            { OrderOrderlineStatus.Claimed, "ClaimedCount" },
            { OrderOrderlineStatus.Canceled, "CanceledCount" }
        };
    }
}
