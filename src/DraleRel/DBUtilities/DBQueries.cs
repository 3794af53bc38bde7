using DraleRel.DbContext;
using DraleRel.Loggers;
using DraleRel.Repositories.Employees;
using DraleRel.Repositories.Messaging;
using DraleRel.Repositories.OrderStatus;
using DraleRel.Services.Orders;
using Microsoft.Data.SqlClient;

namespace DraleRel.DBUtilities;

/// <summary>
/// The synchronous calls of the order feed, handed to the repositories. The asynchronous ones run
/// on the thread pool, so a caller on the UI thread does not wait on its own message loop.
/// </summary>
public static class DBQueries
{
    /// <summary>
    /// One context is shared by every repository. It only builds connections, and each call opens
    /// and disposes its own.
    /// </summary>
    private static readonly DatabaseContext Context = new();
    internal static readonly MessagingRepository Messaging = new(Context, new FileLogger<MessagingRepository>());
    internal static readonly OrderStatusService StatusService = new(
        new OrderStatusRepository(Context, new FileLogger<OrderStatusRepository>()),
        new OrderlineStatusRepository(Context, new FileLogger<OrderlineStatusRepository>()));
    private static readonly EmployeeRepository Employees = new(Context, new FileLogger<EmployeeRepository>());

    public static string GetLicenseNo()
    {
        using var connection = Context.GetConnection();
        connection.Open();
        using var command = new SqlCommand("SELECT LicenseNo FROM SystemSettings WHERE DepartmentNo = @DepartmentNo", connection);
        command.Parameters.Add("@DepartmentNo", System.Data.SqlDbType.VarChar).Value = Properties.Settings.Default.DepartmentNo;
        // No row gives null and a NULL value gives DBNull; both come back as an empty string.
        return command.ExecuteScalar()?.ToString() ?? string.Empty;
    }

    public static List<EmployeeModel> GetEmployees() => Employees.GetEmployeesRaw();

    public static List<InternalMessagesModel> GetMessages() => Messaging.GetMessages();

    public static void WriteMessageToDB(string tableRef, string message, MessageRecipient recipient) =>
        Messaging.WriteMessage(tableRef, message, recipient);

    /// <summary>
    /// Wait blocks until the write is done, and a failure surfaces as an AggregateException
    /// wrapping the repository's exception.
    /// </summary>
    public static void OrderlinesStatusUpdate(OrderlineModel orderline, OrderOrderlineStatus fromStatus) =>
        Task.Run(() => StatusService.RecordOrderlineStatusAsync(orderline, fromStatus)).Wait();

    public static void OrderStatusRecord(OrderModel order) =>
        Task.Run(() => StatusService.RecordOrderStatusAsync(order)).Wait();
}
