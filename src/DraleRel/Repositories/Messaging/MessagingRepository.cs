/*
 * Stores and reads short internal messages in the zKitchenAppInternalMessages table, each tagged
 * with this installation's department number and a table reference. WriteMessage inserts a message
 * whose Status holds the recipient's numeric value. GetMessages returns those still below status 2
 * from the last hour, and UpdateMessageStatus moves a message to a higher status and refreshes its
 * timestamp. Read and update failures are only logged, while a failed write reaches the caller as
 * an exception.
 */
using Microsoft.Extensions.Logging;
using DraleRel.DbContext;
using DraleRel.Models;
using DraleRel.Properties;
using System.Data;
using Microsoft.Data.SqlClient;

namespace DraleRel.Repositories.Messaging
{
    public class MessagingRepository
    {
        private readonly DatabaseContext _databaseContext;
        private readonly ILogger<MessagingRepository> _logger;

        public MessagingRepository(DatabaseContext databaseContext, ILogger<MessagingRepository> logger)
        {
            _databaseContext = databaseContext;
            _logger = logger;
        }

        public List<InternalMessagesModel> GetMessages()
        {
            var messages = new List<InternalMessagesModel>();
            try
            {
                using (var connection = _databaseContext.GetConnection())
                {
                    connection.Open();
                    // Only messages with Status below 2 and a timestamp within the last 60
                    // minutes, measured against the local clock, are returned. No department
                    // filter is applied, so messages from every department appear.
                    string sql = @"
                SELECT ID, DepartmentNo, TableRef, Message, Status, MessageTimestamp 
                FROM zKitchenAppInternalMessages 
                WHERE Status < 2 AND MessageTimestamp > @DateTime";

                    using (var command = new Microsoft.Data.SqlClient.SqlCommand(sql, connection))
                    {
                        command.Parameters.Add("@DateTime", System.Data.SqlDbType.DateTime).Value = DateTime.Now.AddMinutes(-60);

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // The Status column is read back into Recipient by casting to
                                // MessageRecipient, the same numeric value that WriteMessage and
                                // UpdateMessageStatus store.
                                messages.Add(new InternalMessagesModel
                                {
                                    ID = reader.GetInt32(0),
                                    DepartmentNo = reader.GetString(1),
                                    TableRef = reader.GetString(2),
                                    Message = reader.GetString(3),
                                    Recipient = (MessageRecipient)reader.GetInt32(4),
                                    MessageTimestamp = reader.GetDateTime(5)
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller gets an empty or partly filled
                // list rather than an exception.
                _logger.LogError(ex, "Failed to fetch internal messages.");
            }

            return messages;
        }

        public void UpdateMessageStatus(int messageId, MessageRecipient recipient)
        {
            try
            {
                using (var connection = _databaseContext.GetConnection())
                {
                    connection.Open();
                    // Status < @Status lets a message only move forward: if the stored status is
                    // already equal to or above the recipient's value, no row changes and nothing
                    // is reported. Refreshing MessageTimestamp restarts the 60-minute window that
                    // GetMessages uses.
                    string sql = @"
                UPDATE zKitchenAppInternalMessages 
                SET Status = @Status, StatusDescription = @StatusDescription, MessageTimestamp = @DateTime 
                WHERE ID = @ID AND Status < @Status";

                    using (var command = new Microsoft.Data.SqlClient.SqlCommand(sql, connection))
                    {
                        command.Parameters.Add("@ID", System.Data.SqlDbType.Int).Value = messageId;
                        command.Parameters.Add("@Status", System.Data.SqlDbType.Int).Value = (int)recipient;
                        // StatusDescription stores the enum member name alongside its numeric
                        // value.
                        command.Parameters.Add("@StatusDescription", System.Data.SqlDbType.VarChar).Value = recipient.ToString();
                        command.Parameters.Add("@DateTime", System.Data.SqlDbType.DateTime).Value = DateTime.Now;

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged only, so the caller cannot tell whether the update happened.
                _logger.LogError(ex, "Failed to update message status.");
            }
        }

        public void WriteMessage(string tableRef, string message, MessageRecipient recipient)
        {
            try
            {
                using (var connection = _databaseContext.GetConnection())
                {
                    connection.Open();
                    string sql = @"
                INSERT INTO zKitchenAppInternalMessages
                (DepartmentNo, TableRef, Message, Status, StatusDescription, MessageTimestamp)
                VALUES (@DepartmentNo, @TableRef, @Message, @Status, @StatusDescription, @MessageTimestamp)";

                    using (var command = new Microsoft.Data.SqlClient.SqlCommand(sql, connection))
                    {
                        // DepartmentNo comes from application settings, not from the caller.
                        command.Parameters.Add("@DepartmentNo", SqlDbType.VarChar).Value = Settings.Default.DepartmentNo;
                        command.Parameters.Add("@TableRef", SqlDbType.VarChar).Value = tableRef;
                        command.Parameters.Add("@Message", SqlDbType.VarChar).Value = message;
                        command.Parameters.Add("@Status", SqlDbType.Int).Value = (int)recipient;
                        command.Parameters.Add("@StatusDescription", SqlDbType.VarChar).Value = recipient.ToString();
                        command.Parameters.Add("@MessageTimestamp", SqlDbType.DateTime).Value = DateTime.Now;

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to write internal message to database.");
                // The original exception is logged here but not attached to the new one, which
                // carries only a fixed message for display.
                throw new Exception("OBS! Kunne ikke skrive intern melding. Kontakt forhandler.");
            }
        }
    }
}
