using System.Reflection;
using DraleRel.DBUtilities;
using DraleRel.Handlers;
using DraleRel.Properties;
using DraleRel.Services.Orders;
using Microsoft.Data.SqlClient;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DraleRel.Tests;

/// <summary>
/// Runs posted work at once, so what the feed hands to the UI thread is done when a call returns.
/// </summary>
internal sealed class InlineContext : SynchronizationContext
{
    public override void Post(SendOrPostCallback d, object? state) => d(state);
}

/// <summary>
/// Stands for the UI thread: what is sent runs at once and is marked as run there, and what is
/// posted waits for RunPosted.
/// </summary>
internal sealed class QueuedContext : SynchronizationContext
{
    private readonly Queue<(SendOrPostCallback Callback, object? State)> _posted = new();

    public bool InSend { get; private set; }

    public override void Send(SendOrPostCallback d, object? state)
    {
        var outer = InSend;
        InSend = true;
        d(state);
        InSend = outer;
    }

    public override void Post(SendOrPostCallback d, object? state) => _posted.Enqueue((d, state));

    public void RunPosted()
    {
        while (_posted.Count > 0)
        {
            var (callback, state) = _posted.Dequeue();
            callback(state);
        }
    }
}

internal static class TestSupport
{
    public static readonly string Root = FindRoot();
    public static readonly string DbFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "DraleRel.Tests")).FullName;

    /// <summary>
    /// A fresh demo database with the settings pointed at it, and an empty order list.
    /// </summary>
    public static void ResetDatabase()
    {
        DemoDatabase.Program.Create(DbFolder, "DraleRel",
            Path.Combine(Root, "src", "DraleRel", "Database", "zKitchenApp.sql"), Path.Combine(Root, "stubs", "pos", "pos.sql"));
        Settings.Default.Server = DbFolder;
        Settings.Default.Database = "DraleRel";
        Settings.Default.WinAuth = false;
        Settings.Default.Password = string.Empty;
        Settings.Default.DepartmentNo = "1";
        Settings.Default.WithoutWaiterView = false;
        Settings.Default.ManualSMSSending = false;
        Settings.Default.CustomerSMSEnabled = false;
        Settings.Default.PucksEnabled = false;
        Settings.Default.StartCollapsed = false;
        Settings.Default.EnableKitchenCompleteOrder = false;
        Settings.Default.OrderlineRuleSettings = string.Empty;
        KitchenComHandler.UIThread = new InlineContext();
        KitchenComHandler.OrderList.Clear();
        KitchenComHandler.MessageList.Clear();
        GlobalVariables.InitOrderlineRules();
    }

    /// <summary>
    /// One pass of the order feed, as the database worker runs it.
    /// </summary>
    public static void PollFeed()
    {
        var service = new OrderService();
        service.PatchOrders(service.GetOrdersFromDb(), KitchenComHandler.OrderList, KitchenComHandler.UIThread);
    }

    public static OrderModel Order(int orderId) => KitchenComHandler.OrderList.Single(x => x.OrderID == orderId);

    /// <summary>
    /// Runs SQL whose values are handed in as @p0, @p1 and so on.
    /// </summary>
    public static object? Sql(string sql, params object[] values)
    {
        using var connection = new SqlConnection(DBConnections.GetConString());
        connection.Open();
        using var command = new SqlCommand(sql, connection);
        for (var i = 0; i < values.Length; i++) command.Parameters.AddWithValue($"@p{i}", values[i]);
        return command.ExecuteScalar();
    }

    public static object? CallPrivate(Type type, string method, object? target, params object[] args) =>
        type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance)!.Invoke(target, args);

    /// <summary>
    /// Raises a control's protected On… method, as a mouse event on it would.
    /// </summary>
    public static void Raise(Control control, string onMethod, EventArgs args) =>
        control.GetType().GetMethod(onMethod, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { args.GetType() }, null)!
            .Invoke(control, new object[] { args });

    public static Form Show(Control control)
    {
        var form = new Form { Size = new Size(400, 700) };
        form.Controls.Add(control);
        form.Show();
        Application.DoEvents();
        return form;
    }

    private static string FindRoot()
    {
        var dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "DraleRel.slnx")))
        {
            dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar))!;
        }
        return dir;
    }
}
