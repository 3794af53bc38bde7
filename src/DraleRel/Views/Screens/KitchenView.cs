/*
 * Shows a ticket per order and a row of message buttons, kept in step with KitchenComHandler each
 * second once Load has initialised it. Recipient, ShownOrders and CreateBong are the points a
 * subclass overrides to show other orders, tickets and messages through the same refresh.
 */
using DraleRel.Controls;
using DraleRel.DBUtilities;
using DraleRel.Handlers;
using DraleRel.Loggers;

namespace DraleRel.Views.Screens;

/// <summary>
/// The kitchen screen: one ticket per order, and the messages addressed to the kitchen.
/// </summary>
public class KitchenView : Form
{
    private readonly DoubleBufferFlowLayoutPanel _bongPanel = new() { Dock = DockStyle.Fill, AutoScroll = true };
    private readonly FlowLayoutPanel _messagePanel = new() { Dock = DockStyle.Bottom, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
    private readonly System.Windows.Forms.Timer _refreshTimer = new() { Interval = 1000 };

    public KitchenView()
    {
        Text = "Kjøkken";
        BackColor = Color.DimGray;
        Size = new Size(1280, 800);
        Controls.Add(_bongPanel);
        Controls.Add(_messagePanel);
        _refreshTimer.Tick += (_, _) => RefreshView();
        Load += (_, _) =>
        {
            KitchenComHandler.InitKitchenComHandler();
            RefreshView();
            _refreshTimer.Start();
        };
    }

    protected virtual MessageRecipient Recipient => MessageRecipient.Kitchen;

    protected virtual List<OrderModel> ShownOrders() => KitchenComHandler.OrderList.ToList();

    protected virtual BaseBong CreateBong(OrderModel order) =>
        new KitchenBong(order, new FileLogger<BaseBong>(), DBQueries.StatusService);

    /// <summary>
    /// Adds a ticket for each shown order without one, removes those whose order is no longer
    /// shown, and lists the screen's messages as buttons that mark them done.
    /// </summary>
    internal void RefreshView()
    {
        var orders = ShownOrders();
        // Tickets are matched to orders through their Order. ToList takes a copy, so the panel's
        // controls can change while stale tickets are removed and disposed.
        foreach (var bong in _bongPanel.Controls.OfType<BaseBong>().Where(x => !orders.Contains(x.Order)).ToList())
        {
            _bongPanel.Controls.Remove(bong);
            bong.Dispose();
        }
        // New tickets go to the end of the panel in list order, while existing ones keep their
        // place and are not rebuilt.
        foreach (var order in orders.Where(x => _bongPanel.Controls.OfType<BaseBong>().All(b => b.Order != x)).ToList())
        {
            var bong = CreateBong(order);
            _bongPanel.Controls.Add(bong);
            bong.UpdateLayoutSize();
        }

        var messages = KitchenComHandler.MessageList.ToList().Where(x => x.Recipient == Recipient).ToList();
        // Each button carries its message in Tag, so when the tags match the messages one for one,
        // the row is left as it is. The ticket sync above has already run by this point.
        if (_messagePanel.Controls.Cast<Control>().Select(x => x.Tag).SequenceEqual(messages)) return;
        foreach (var old in _messagePanel.Controls.Cast<Control>().ToList()) old.Dispose();
        foreach (var message in messages)
        {
            var button = new Button { Text = $"{message.TableRef} {message.Message}".Trim(), Tag = message, AutoSize = true, BackColor = GlobalVariables.OrderInfoColor };
            button.Click += (_, _) =>
            {
                // The done state is written to the database first and then set on the message, so
                // the filter above drops it. The refresh shows the change at once rather than on
                // the next tick.
                DBQueries.Messaging.UpdateMessageStatus(message.ID, MessageRecipient.Completed);
                message.Recipient = MessageRecipient.Completed;
                RefreshView();
            };
            _messagePanel.Controls.Add(button);
        }
    }
}
