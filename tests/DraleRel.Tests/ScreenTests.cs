/*
 * Checks the kitchen, waiter, customer display and back office screens against a freshly built
 * demo database. Each test changes orderline statuses in one of two ways. One is through the
 * database update path, the other only on the in-memory models. Then it calls a view or one of its
 * static helpers. The waiter test checks the in-memory statuses as well as the status tables,
 * while the display and article tests only read the shared order list. The message test clicks a
 * button through reflection and then confirms that the stored message is gone.
 */
using DraleRel.DBUtilities;
using DraleRel.Handlers;
using DraleRel.Views;
using DraleRel.Views.Screens;
using static DraleRel.Tests.TestSupport;

namespace DraleRel.Tests;

public class ScreenTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test starts from this reset and from one
    /// feed pass that fills KitchenComHandler.OrderList.
    /// </summary>
    public ScreenTests()
    {
        ResetDatabase();
        PollFeed();
    }

    /// <summary>
    /// The old status is read before it is overwritten, because OrderlinesStatusUpdate is handed
    /// both the changed line and the status it had before.
    /// </summary>
    private static void Complete(OrderlineModel line)
    {
        var from = line.Status;
        line.Status = OrderOrderlineStatus.Completed;
        DBQueries.OrderlinesStatusUpdate(line, from);
    }

    [Fact]
    public void The_waiter_claims_the_completed_lines_and_the_order_once_all_are_claimed()
    {
        var order = Order(2);
        Complete(order.Orderlines.Single(x => x.OrderlineID == 3));

        WaiterView.ClaimOrder(order);
        Assert.Equal(OrderOrderlineStatus.Claimed, order.Orderlines.Single(x => x.OrderlineID == 3).Status);
        // The claimed line is also read back from the status table, so the claim must have been
        // stored and not only set in memory.
        Assert.Equal(2, Sql("SELECT ClaimedCount FROM zKitchenAppOrderlinesStatus WHERE OrderlineRef = 3"));
        Assert.Equal(OrderOrderlineStatus.Received, order.Status);

        Complete(order.Orderlines.Single(x => x.OrderlineID == 4));
        Complete(order.Orderlines.Single(x => x.OrderlineID == 5));
        // With the other two lines now completed, a second claim covers every line, and the order
        // itself becomes Claimed.
        WaiterView.ClaimOrder(order);
        Assert.Equal(OrderOrderlineStatus.Claimed, order.Status);
        Assert.Equal(4, Sql("SELECT Status FROM zKitchenAppOrdersStatus WHERE OrderRef = 2"));
    }

    [Fact]
    public void The_customer_display_splits_orders_in_making_from_ready_ones()
    {
        // These statuses are set only in memory. Order 1, completed, is expected under "12" in the
        // ready list, and order 2, in making, under "Bord 4".
        Order(1).Status = OrderOrderlineStatus.Completed;
        Order(2).Status = OrderOrderlineStatus.InMaking;
        using var view = new CustomerDisplayView();

        view.RefreshView();
        Assert.Equal(new[] { "Bord 4", "14" }, view.InMakingList.Items.Cast<string>());
        Assert.Equal(new[] { "12" }, view.ReadyList.Items.Cast<string>());
    }

    [Fact]
    public void The_article_overview_counts_what_is_left_to_make_with_its_tables()
    {
        Complete(Order(3).Orderlines[0]);
        Order(2).Orderlines.Single(x => x.OrderlineID == 5).Status = OrderOrderlineStatus.Claimed;

        var articles = BackofficeView.BuildArticleOverview(KitchenComHandler.OrderList.ToList());

        // The articles come back sorted by name, and the expected "1(2)" fixes the pizza's count
        // text exactly.
        Assert.Equal(new[] { "Burger", "Pizza", "Suppe" }, articles.Select(x => x.Name));
        var pizza = articles[1];
        Assert.Equal("1(2)", pizza.CountFormatted);
        Assert.Equal(new[] { "Bord 4", "14" }, pizza.TableNos);
    }

    [Fact]
    public void Messages_show_on_their_screen_and_a_click_marks_them_done()
    {
        // No feed pass reads messages here, so the stored message is copied into the shared list
        // by hand before the views are built.
        DBQueries.WriteMessageToDB("4", "Mer brød", MessageRecipient.Kitchen);
        KitchenComHandler.MessageList.AddRange(DBQueries.GetMessages());
        using var kitchen = new KitchenView();
        using var waiter = new WaiterView();

        kitchen.RefreshView();
        waiter.RefreshView();
        // The message panel is told apart as the only plain FlowLayoutPanel that is not a
        // DoubleBufferFlowLayoutPanel. A message for the kitchen leaves the waiter's panel empty.
        var messages = kitchen.Controls.OfType<FlowLayoutPanel>().Single(x => x is not Controls.DoubleBufferFlowLayoutPanel);
        Assert.Empty(waiter.Controls.OfType<FlowLayoutPanel>().Single(x => x is not Controls.DoubleBufferFlowLayoutPanel).Controls);
        var button = Assert.IsType<Button>(Assert.Single(messages.Controls.Cast<Control>()));
        Assert.Equal("4 Mer brød", button.Text);
        Assert.Equal(3, kitchen.Controls.OfType<Controls.DoubleBufferFlowLayoutPanel>().Single().Controls.Count);

        // Raise calls the button's protected OnClick just as a mouse click would. Afterwards both
        // the button and the stored message must be gone.
        Raise(button, "OnClick", EventArgs.Empty);
        Assert.Empty(messages.Controls);
        Assert.Empty(DBQueries.GetMessages());
    }
}
