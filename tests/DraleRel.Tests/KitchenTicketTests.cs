/*
 * Drives the kitchen ticket control (KitchenBong) and KitchenComHandler through simulated mouse
 * events and private calls, then checks the in-memory statuses of orders and lines, the row
 * colours and ticket layout, and the counts and statuses written to the zKitchenApp status tables.
 * xUnit builds a new instance for each fact, so every test starts from a reset database that has
 * been polled once, with orders 1 to 3 loaded. Clicks are raised by invoking the protected
 * handlers of the grid and the reference button by name, so no real input is needed. Private
 * members of KitchenComHandler, such as UpdateDisplayTimer and RemoveOrders, are called by
 * reflection with a null target because they are static.
 */
using DraleRel.Controls;
using DraleRel.DBUtilities;
using DraleRel.Handlers;
using DraleRel.Loggers;
using DraleRel.Models.OrderlineRules;
using DraleRel.Properties;
using static DraleRel.Tests.TestSupport;

namespace DraleRel.Tests;

public class KitchenTicketTests
{
    public KitchenTicketTests()
    {
        ResetDatabase();
        PollFeed();
    }

    /// <summary>
    /// Builds a ticket for the order with a new file logger and the shared DBQueries.StatusService,
    /// which is the same service the feed tests use to record line status.
    /// </summary>
    private static KitchenBong Ticket(OrderModel order) => new(order, new FileLogger<BaseBong>(), DBQueries.StatusService);

    /// <summary>
    /// Finds the grid row bound to the given line and skips course header rows. Single throws if
    /// the line is missing or shown twice, so a wrong row set fails the test here.
    /// </summary>
    private static DataGridViewRow Row(BaseBong bong, int orderlineId) =>
        bong.OrderlinesDGV.Rows.Cast<DataGridViewRow>().Single(x => x.DataBoundItem is OrderlineModel ol and not OrderlineHeader && ol.OrderlineID == orderlineId);

    /// <summary>
    /// Simulates a mouse release at point (5,5) in column 1 of the line's row by invoking the
    /// grid's protected OnCellMouseUp. The button defaults to left, and the tests use right to move
    /// a line from in making to awaiting.
    /// </summary>
    private static void ClickRow(BaseBong bong, int orderlineId, MouseButtons button = MouseButtons.Left) =>
        Raise(bong.OrderlinesDGV, "OnCellMouseUp", new DataGridViewCellMouseEventArgs(1, Row(bong, orderlineId).Index, 5, 5, new MouseEventArgs(button, 1, 5, 5, 0)));

    /// <summary>
    /// Simulates a press on the order reference button through its OnMouseDown. A click there acts
    /// on the lines of the order rather than on one row.
    /// </summary>
    private static void ClickReference(BaseBong bong, MouseButtons button = MouseButtons.Left) =>
        Raise(bong.OrderRefBtn, "OnMouseDown", new MouseEventArgs(button, 1, 5, 5, 0));

    private static string Stages(int orderlineId) => (string)Sql(
        "SELECT ReceivedCount || ',' || InMakingCount || ',' || AwaitingCount || ',' || CompletedCount || ',' || ClaimedCount FROM zKitchenAppOrderlinesStatus WHERE OrderlineRef = @p0", orderlineId)!;

    [Fact]
    public void Clicks_move_line_stages_record_them_and_the_order_status_follows()
    {
        var order = Order(2);
        using var form = Show(Ticket(order));
        var bong = form.Controls.OfType<KitchenBong>().Single();
        var soup = order.Orderlines.Single(x => x.OrderlineID == 3);

        // A left click on a received line moves both of its items to in making. The order follows,
        // and its stored status becomes 1.
        ClickRow(bong, 3);
        Assert.Equal(OrderOrderlineStatus.InMaking, soup.Status);
        Assert.Equal("0,2,0,0,0", Stages(3));
        Assert.Equal(OrderOrderlineStatus.InMaking, order.Status);
        Assert.Equal(1, Sql("SELECT Status FROM zKitchenAppOrdersStatus WHERE OrderRef = 2"));

        // A right click moves the line on to awaiting, and a further left click completes it,
        // which moves both items into the completed count and sets the completion time.
        ClickRow(bong, 3, MouseButtons.Right);
        Assert.Equal(OrderOrderlineStatus.Awaiting, soup.Status);
        ClickRow(bong, 3);
        Assert.Equal(OrderOrderlineStatus.Completed, soup.Status);
        Assert.Equal("0,0,0,2,0", Stages(3));
        Assert.NotNull(soup.OrderlineCompletedTimeStamp);

        // The reference moves every line of the current course: the mains are not reached yet.
        order.ActiveOrderlineRule = 2;
        ClickReference(bong);
        Assert.Equal(OrderOrderlineStatus.InMaking, order.Orderlines.Single(x => x.OrderlineID == 4).Status);
        Assert.Equal(OrderOrderlineStatus.Received, order.Orderlines.Single(x => x.OrderlineID == 5).Status);

        // With rule 3 active, two reference clicks take every remaining line to completed, after
        // which the order is completed and its stored status is 3.
        order.ActiveOrderlineRule = 3;
        ClickReference(bong);
        ClickReference(bong);
        Assert.All(order.Orderlines, x => Assert.Equal(OrderOrderlineStatus.Completed, x.Status));
        Assert.Equal(OrderOrderlineStatus.Completed, order.Status);
        Assert.Equal(3, Sql("SELECT Status FROM zKitchenAppOrdersStatus WHERE OrderRef = 2"));

        // A row click reopens a completed line, and the order with it.
        ClickRow(bong, 5);
        Assert.Equal(OrderOrderlineStatus.InMaking, order.Status);

        // A right click claims the completed lines, and the order with them; a later click on the
        // reference leaves the order claimed.
        ClickRow(bong, 5);
        // Enabled before the right click on the reference, which is expected to claim the order.
        Settings.Default.EnableKitchenCompleteOrder = true;
        ClickReference(bong, MouseButtons.Right);
        // RemoveOrders runs between the claim and the next reference click, so the assertions
        // below check that the claimed status survives both.
        CallPrivate(typeof(KitchenComHandler), "RemoveOrders", null);
        ClickReference(bong);
        Assert.Equal(OrderOrderlineStatus.Claimed, order.Status);
        Assert.Equal(4, Sql("SELECT Status FROM zKitchenAppOrdersStatus WHERE OrderRef = 2"));
    }

    [Fact]
    public void Rows_take_the_colour_of_their_status_and_action_stage()
    {
        var order = Order(1);
        using var form = Show(Ticket(order));
        var bong = form.Controls.OfType<KitchenBong>().Single();
        // Refreshes the grid before reading the row colour, so each check sees the colour set by
        // the latest repaint.
        Color Painted()
        {
            bong.OrderlinesDGV.Refresh();
            return Row(bong, 1).DefaultCellStyle.BackColor;
        }

        // A received line has the ticket colour, and the first click (in making) gives Active. An
        // action stage then overrides the status colour, and after the second click the row is
        // Inactive even though the line still carries Stage3.
        Assert.Equal(GlobalVariables.BongColor, Painted());
        ClickRow(bong, 1);
        Assert.Equal(GlobalVariables.Active, Painted());
        order.Orderlines[0].ActionRequired = ActionRequired.Stage3;
        Assert.Equal(GlobalVariables.ActionStageColors[ActionRequired.Stage3], Painted());
        ClickRow(bong, 1);
        Assert.Equal(GlobalVariables.Inactive, Painted());
    }

    [Fact]
    public void Lines_are_grouped_by_course_and_a_header_click_folds_its_group()
    {
        // Order 1 has a single kitchen line, so its list gets no course headers.
        var single = new GroupedBindingList(Order(1).Orderlines, false);
        Assert.DoesNotContain(single, x => x is OrderlineHeader);

        var order = Order(2);
        // Order 2 gets one header per course, in course order, and its lines come after them in id
        // order.
        var grouped = new GroupedBindingList(order.Orderlines, false);
        Assert.Equal(new[] { "Forrett", "Hovedrett", "Dessert" }, grouped.OfType<OrderlineHeader>().Select(x => x.Description));
        Assert.Equal(new[] { 3, 4, 5 }, grouped.Where(x => x is not OrderlineHeader).Select(x => x.OrderlineID));

        // The setting is set only while this list is built, and every group of that list starts
        // folded. It is then cleared, so the ticket below opens unfolded.
        Settings.Default.StartCollapsed = true;
        Assert.All(new GroupedBindingList(order.Orderlines, false).ToggleState.Values, Assert.False);
        Settings.Default.StartCollapsed = false;

        using var form = Show(Ticket(order));
        var bong = form.Controls.OfType<KitchenBong>().Single();
        // Fixes the height before the fold, so that the shrink can be measured against it.
        bong.UpdateLayoutSize();
        int height = bong.Height;
        var mains = bong.OrderlinesDGV.Rows.Cast<DataGridViewRow>().Single(x => x.DataBoundItem is OrderlineHeader { Description: "Hovedrett" });
        Raise(bong.OrderlinesDGV, "OnCellMouseUp", new DataGridViewCellMouseEventArgs(1, mains.Index, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)));
        Assert.False(Row(bong, 4).Visible);
        Assert.True(Row(bong, 5).Visible);
        Assert.True(bong.Height < height);
        Raise(bong.OrderlinesDGV, "OnCellMouseUp", new DataGridViewCellMouseEventArgs(1, mains.Index, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)));
        Assert.True(Row(bong, 4).Visible);
        Assert.Equal(OrderOrderlineStatus.Received, order.Orderlines.Single(x => x.OrderlineID == 4).Status);

        // A finished order's list drops a line once it is completed.
        var finished = new GroupedBindingList(order.Orderlines, true);
        order.Orderlines.Single(x => x.OrderlineID == 3).Status = OrderOrderlineStatus.Completed;
        Assert.DoesNotContain(finished, x => x.OrderlineID == 3);

        // A line is added and another removed before the UI thread runs what the lists posted.
        var ui = new QueuedContext();
        KitchenComHandler.UIThread = ui;
        order.Orderlines.Add(new OrderlineModel { OrderID = 2, OrderlineID = 8, Description = "Kake", OrderlineRuleset = order.Orderlines[2].OrderlineRuleset });
        order.Orderlines.RemoveAt(0);
        ui.RunPosted();
        Assert.Contains(grouped, x => x.OrderlineID == 8);
    }

    [Fact]
    public void Timers_raise_action_stages_past_the_kitchen_estimate_the_waiter_estimate_or_the_action_stages()
    {
        // Rule 9 sets only a kitchen estimate of 15 minutes, and rule 10 sets only a waiter
        // estimate of 3 minutes.
        var rule = new OrderlineRuleModel { ID = 9, Priority = Priority.Other, KitchenEstimatedTime = 15 };
        var waiterRule = new OrderlineRuleModel { ID = 10, Priority = Priority.Other, WaiterEstimatedTime = 3 };
        var now = DateTime.Now;
        // Builds a line whose timestamps lie the given numbers of minutes before now. The last
        // action defaults to 10 minutes ago.
        OrderlineModel Line(OrderOrderlineStatus status, OrderlineRuleModel ruleset, double receivedMinutes, double? completedMinutes, double actionMinutes = 10) => new()
        {
            Status = status,
            OrderlineRuleset = ruleset,
            OrderlineReceivedTimeStamp = now.AddMinutes(-receivedMinutes),
            OrderlineCompletedTimeStamp = completedMinutes == null ? null : now.AddMinutes(-completedMinutes.Value),
            LastActionPreformedTimeStamp = now.AddMinutes(-actionMinutes),
        };
        var late = Line(OrderOrderlineStatus.InMaking, rule, 20, null);
        var onTime = Line(OrderOrderlineStatus.InMaking, rule, 10, null);
        var waiting = Line(OrderOrderlineStatus.Completed, rule, 20, 6);
        var waiterLate = Line(OrderOrderlineStatus.Completed, waiterRule, 20, 4);
        var touched = Line(OrderOrderlineStatus.Completed, rule, 30, 20, 0.5);
        touched.ActionRequired = ActionRequired.Stage3;
        // The handler works on its shared static OrderList, so the list is cleared and given one
        // order 9 that holds only these lines.
        KitchenComHandler.OrderList.Clear();
        KitchenComHandler.OrderList.Add(new OrderModel { OrderID = 9, Status = OrderOrderlineStatus.InMaking, Orderlines = new(new List<OrderlineModel> { late, onTime, waiting, waiterLate, touched }) });

        CallPrivate(typeof(KitchenComHandler), "UpdateDisplayTimer", null);

        // Worked through: late was received 20 minutes ago, past the 15-minute kitchen estimate,
        // so it is at Stage3, while onTime, received 10 minutes ago, stays at Stage0. waiterLate
        // was completed 4 minutes ago, past the 3-minute waiter estimate, so it is at Stage3.
        // touched had an action half a minute ago, so its Stage3 falls back to Stage0.
        Assert.Equal((ActionRequired.Stage3, ActionRequired.Stage0), (late.ActionRequired, onTime.ActionRequired));
        Assert.Equal((ActionRequired.Stage1, ActionRequired.Stage3), (waiting.ActionRequired, waiterLate.ActionRequired));
        Assert.Equal(ActionRequired.Stage0, touched.ActionRequired);
        // onTime shows its 10 minutes since it was received. waiting shows the 6 minutes since
        // completion, then in brackets the 14 minutes from receipt (20 minutes ago) to completion
        // (6 minutes ago).
        Assert.Equal("10:00", onTime.DisplayTimer);
        Assert.Equal(" 06:00 \n(14:00)", waiting.DisplayTimer);
    }

    [Fact]
    public void Without_waiter_screen_a_completed_order_is_claimed_after_the_timeout_and_removed()
    {
        // The timeout is 1 second and the completion time is set 5 seconds back, so the order is
        // already past due when the timer runs.
        Settings.Default.WithoutWaiterView = true;
        Settings.Default.RemoveOrdersWhenWithoutWaiterscreenTimerInSec = 1;
        var order = Order(1);
        var burger = order.Orderlines[0];
        burger.Status = OrderOrderlineStatus.Completed;
        // Records the burger's move from received to completed, so that the stored counts match
        // the line before the claim moves them on to claimed.
        DBQueries.OrderlinesStatusUpdate(burger, OrderOrderlineStatus.Received);
        order.Status = OrderOrderlineStatus.Completed;
        order.CompletedTimeStamp = DateTime.Now.AddSeconds(-5);

        CallPrivate(typeof(KitchenComHandler), "UpdateDisplayTimer", null);
        Assert.Equal((OrderOrderlineStatus.Claimed, OrderOrderlineStatus.Claimed), (order.Status, burger.Status));
        // The feed reads between the claim and RemoveOrders, and no longer finds the claimed order.
        PollFeed();
        CallPrivate(typeof(KitchenComHandler), "RemoveOrders", null);

        Assert.DoesNotContain(order, KitchenComHandler.OrderList);
        Assert.Equal(OrderOrderlineStatus.Claimed, order.Status);
        Assert.Equal(4, Sql("SELECT Status FROM zKitchenAppOrdersStatus WHERE OrderRef = 1"));
        Assert.Equal(2, Sql("SELECT ClaimedCount FROM zKitchenAppOrderlinesStatus WHERE OrderlineRef = 1"));
        // A later poll must not bring the removed order back into the list.
        PollFeed();
        Assert.DoesNotContain(KitchenComHandler.OrderList, x => x.OrderID == 1);

        // An order that times out before the display worker reaches it is claimed on the UI thread.
        var takeaway = Order(3);
        var pizza = takeaway.Orderlines[0];
        pizza.Status = OrderOrderlineStatus.Completed;
        takeaway.Status = OrderOrderlineStatus.Completed;
        takeaway.CompletedTimeStamp = DateTime.Now.AddSeconds(-5);
        // The pizza's change handler records whether it ran while the queued context was inside a
        // Send, and the test uses this to tell that the claim was made on the UI thread.
        var ui = new QueuedContext();
        KitchenComHandler.UIThread = ui;
        bool? claimedOnUIThread = null;
        pizza.PropertyChanged += (_, _) => claimedOnUIThread = ui.InSend;
        CallPrivate(typeof(KitchenComHandler), "RemoveOrders", null);
        Assert.Equal((OrderOrderlineStatus.Claimed, true), (pizza.Status, claimedOnUIThread));
        Assert.DoesNotContain(takeaway, KitchenComHandler.OrderList);
    }

    [Fact]
    public void Manual_sms_sending_shows_the_sms_button_once_the_order_is_completed()
    {
        // With manual SMS sending and no waiter screen, the order info row that holds the SMS
        // button is expected to appear only once the order is completed.
        Settings.Default.WithoutWaiterView = true;
        Settings.Default.ManualSMSSending = true;
        using var form = Show(Ticket(Order(1)));
        var bong = form.Controls.OfType<KitchenBong>().Single();
        int height = bong.Height;

        // The first click puts the only line in making, so the row stays hidden and the height is
        // unchanged. The second click completes the line and the order, which shows the row at 40
        // pixels.
        ClickRow(bong, 1);
        Assert.False(bong.OrderInfoTLP.Visible);
        Assert.Equal(height, bong.Height);
        ClickRow(bong, 1);
        Assert.True(bong.OrderInfoTLP.Visible);
        Assert.Equal(40, bong.OrderInfoTLP.RowStyles[1].Height);
        // The order stays completed, so a click on its reference leaves the button row as it is.
        ClickReference(bong);
        // The ticket has grown by exactly the 40 pixels of that row.
        Assert.Equal((40, height + 40), (bong.OrderInfoTLP.Height, bong.Height));
    }
}
