/*
 * Shows two lists of order references, those still being made and those ready. Both are refreshed
 * each second from the shared order list once Load has initialised KitchenComHandler, and Fill
 * rebuilds a list only when its references differ.
 */
using DraleRel.Handlers;

namespace DraleRel.Views.Screens;

/// <summary>
/// The customers' screen: references of the orders in making and of those ready.
/// </summary>
public class CustomerDisplayView : Form
{
    internal readonly ListBox InMakingList = new() { Dock = DockStyle.Fill };
    internal readonly ListBox ReadyList = new() { Dock = DockStyle.Fill };
    private readonly System.Windows.Forms.Timer _refreshTimer = new() { Interval = 1000 };

    public CustomerDisplayView()
    {
        Text = "Kundeskjerm";
        Size = new Size(1024, 768);
        Font = new Font(Font.FontFamily, 28F, FontStyle.Bold);
        var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 2 };
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        layout.Controls.Add(new Label { Text = "Under arbeid", AutoSize = true }, 0, 0);
        layout.Controls.Add(new Label { Text = "Klar", AutoSize = true }, 1, 0);
        layout.Controls.Add(InMakingList, 0, 1);
        layout.Controls.Add(ReadyList, 1, 1);
        Controls.Add(layout);
        _refreshTimer.Tick += (_, _) => RefreshView();
        Load += (_, _) =>
        {
            KitchenComHandler.InitKitchenComHandler();
            RefreshView();
            _refreshTimer.Start();
        };
    }

    internal void RefreshView()
    {
        // One copy of the shared list serves both filters. Orders with a status past Completed
        // appear in neither list.
        var orders = KitchenComHandler.OrderList.ToList();
        Fill(InMakingList, orders.Where(x => x.Status < OrderOrderlineStatus.Completed));
        Fill(ReadyList, orders.Where(x => x.Status == OrderOrderlineStatus.Completed));
    }

    private static void Fill(ListBox list, IEnumerable<OrderModel> orders)
    {
        // A blank reference falls back to the order ID, so order 42 with no OrderRef shows as
        // "42".
        var refs = orders.Select(x => string.IsNullOrWhiteSpace(x.OrderRef) ? x.OrderID.ToString() : x.OrderRef).ToArray();
        // If the references are the same and in the same order, the listbox is left alone.
        // Otherwise BeginUpdate and EndUpdate hold back repainting while it is cleared and
        // refilled.
        if (list.Items.Cast<string>().SequenceEqual(refs)) return;
        list.BeginUpdate();
        list.Items.Clear();
        list.Items.AddRange(refs);
        list.EndUpdate();
    }
}
