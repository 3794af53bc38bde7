/*
 * Checks the feed that merges the POS tables into KitchenComHandler.OrderList, together with the
 * code that records order and line statuses, messages, employees and orderline rules in the
 * database. Each test starts from a reset database. Tests that need orders poll the feed
 * themselves, change POS or zKitchenApp rows with direct SQL, and poll again to see how the
 * changes are merged. Status writes go through DBQueries and its StatusService, and private static
 * members of KitchenComHandler are reached by reflection.
 */
using System.ComponentModel;
using System.Reflection;
using DraleRel.DBUtilities;
using DraleRel.Handlers;
using DraleRel.Loggers;
using DraleRel.Models.OrderlineRules;
using DraleRel.Repositories.Employees;
using DraleRel.Repositories.Orders;
using DraleRel.Services.Orders;
using DraleRel.DbContext;
using DraleRel.Properties;
using static DraleRel.Tests.TestSupport;

namespace DraleRel.Tests;

public class OrderFeedTests
{
    public OrderFeedTests() => ResetDatabase();

    [Fact]
    public void Feed_merges_new_changed_staged_and_removed_lines_and_cancels_orders_gone_from_the_POS()
    {
        PollFeed();

        Assert.Equal(new[] { 1, 2, 3 }, KitchenComHandler.OrderList.Select(x => x.OrderID));
        // The drink is printed elsewhere, so order 1 brings only its burger, with its alternatives.
        var burger = Assert.Single(Order(1).Orderlines);
        Assert.Equal(new[] { "Uten løk", "Ekstra ost" }, burger.Alternatives);
        // Order 2 starts at the first course while its first-course line is still received.
        Assert.Equal(Priority.First, Order(2).CurrentStep);
        Assert.Equal(2L, Convert.ToInt64(Sql("SELECT ReceivedCount FROM zKitchenAppOrderlinesStatus WHERE OrderlineRef = 3")));
        Assert.Equal(3, Convert.ToInt32(Sql("SELECT COUNT(*) FROM zKitchenAppOrdersStatus")));

        Sql("INSERT INTO OrderLines VALUES (7, 1, 1, 1, 1, 'Suppe', NULL, X'07')");
        Sql("UPDATE OrderLines SET Count = 2 WHERE OrderlineID = 4");
        Sql("UPDATE zKitchenAppOrderlinesStatus SET ReceivedCount = 0, CompletedCount = 2 WHERE OrderlineRef = 3");
        Sql("DELETE FROM OrderLines WHERE OrderlineID = 5");
        Sql("UPDATE Orders SET Closed = 1 WHERE OrderID = 3");
        PollFeed();

        Assert.Contains(Order(1).Orderlines, x => x.OrderlineID == 7 && x.Status == OrderOrderlineStatus.Received);
        Assert.Equal(2m, Order(2).Orderlines.Single(x => x.OrderlineID == 4).Count);
        Assert.Equal(OrderOrderlineStatus.Completed, Order(2).Orderlines.Single(x => x.OrderlineID == 3).Status);
        Assert.DoesNotContain(Order(2).Orderlines, x => x.OrderlineID == 5);
        Assert.Equal(Priority.Second, Order(2).CurrentStep);
        Assert.Equal(OrderOrderlineStatus.Canceled, Order(3).Status);
    }

    [Fact]
    public void A_feed_worker_that_finished_is_restarted_unless_it_was_cancelled()
    {
        using var retryTimer = new System.Windows.Forms.Timer();
        // The handler's private static retryTimer is replaced by a local timer, so that its
        // Enabled flag can be observed.
        typeof(KitchenComHandler).GetField("retryTimer", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, retryTimer);
        // Calls the worker completion handler as if a feed worker had ended, either cancelled or
        // not.
        void Finish(bool cancelled) => CallPrivate(typeof(KitchenComHandler), "Backgroundworkers_RunWorkerCompleted", null,
            new BackgroundWorker { WorkerSupportsCancellation = true }, new RunWorkerCompletedEventArgs(null, null, cancelled));

        Finish(cancelled: true);
        Assert.False(retryTimer.Enabled);
        Finish(cancelled: false);
        Assert.True(retryTimer.Enabled);
    }

    [Fact]
    public void A_count_change_on_a_line_split_over_stages_reaches_its_received_stage()
    {
        PollFeed();
        Sql("UPDATE zKitchenAppOrderlinesStatus SET ReceivedCount = 0, InMakingCount = 1 WHERE OrderlineRef = @p0", 6);
        PollFeed();
        // The count is raised to 2 and then to 3. Each added item must land in the received stage,
        // held as a second in-memory line, while the in making item stays put, which gives 2
        // received plus 1 in making for a count of 3.
        Sql("UPDATE OrderLines SET Count = 2 WHERE OrderlineID = @p0", 6);
        PollFeed();
        Sql("UPDATE OrderLines SET Count = 3 WHERE OrderlineID = @p0", 6);
        PollFeed();

        Assert.Equal(new[] { (OrderOrderlineStatus.Received, 2m), (OrderOrderlineStatus.InMaking, 1m) },
            Order(3).Orderlines.Select(x => (x.Status, x.Count)).OrderBy(x => x.Status));
        Assert.Equal("2,1", Sql("SELECT ReceivedCount || ',' || InMakingCount FROM zKitchenAppOrderlinesStatus WHERE OrderlineRef = @p0", 6));
    }

    [Fact]
    public void What_another_station_records_is_taken_up_and_a_claimed_table_order_stays_until_the_POS_closes_it()
    {
        PollFeed();
        // A change this station has made and not yet written stays.
        Order(3).Status = OrderOrderlineStatus.InMaking;
        PollFeed();
        Assert.Equal(OrderOrderlineStatus.InMaking, Order(3).Status);
        // The counter station: order 12 is ready, then claimed; Bord 4 (a table order) is claimed.
        DBQueries.OrderStatusRecord(new OrderModel { OrderID = 1, Status = OrderOrderlineStatus.Completed });
        DBQueries.OrderStatusRecord(new OrderModel { OrderID = 2, Status = OrderOrderlineStatus.Claimed });
        // The lines of order 2 are moved to claimed in the stage counts as well.
        Sql("UPDATE zKitchenAppOrderlinesStatus SET ClaimedCount = ReceivedCount, ReceivedCount = 0 WHERE OrderlineRef IN (@p0, @p1, @p2)", 3, 4, 5);
        PollFeed();
        Assert.Equal(OrderOrderlineStatus.Completed, Order(1).Status);

        // Once order 1 is claimed, RemoveOrders drops it, while order 2, a table order, stays
        // claimed in the list.
        DBQueries.OrderStatusRecord(new OrderModel { OrderID = 1, Status = OrderOrderlineStatus.Claimed });
        PollFeed();
        CallPrivate(typeof(KitchenComHandler), "RemoveOrders", null);
        Assert.DoesNotContain(KitchenComHandler.OrderList, x => x.OrderID == 1);
        Assert.Equal(OrderOrderlineStatus.Claimed, Order(2).Status);

        // Only after the POS closes order 2 does RemoveOrders drop it.
        Sql("UPDATE Orders SET Closed = 1 WHERE OrderID = @p0", 2);
        PollFeed();
        CallPrivate(typeof(KitchenComHandler), "RemoveOrders", null);
        Assert.DoesNotContain(KitchenComHandler.OrderList, x => x.OrderID == 2);
    }

    [Fact]
    public async Task Orderline_status_moves_counts_between_stages_and_never_below_zero()
    {
        var line = new OrderlineModel { OrderlineID = 3, Count = 2, Status = OrderOrderlineStatus.Received };
        // No row exists yet, so the move from None creates one with both items received.
        await DBQueries.StatusService.RecordOrderlineStatusAsync(line, OrderOrderlineStatus.None);
        line.Status = OrderOrderlineStatus.InMaking;
        await DBQueries.StatusService.RecordOrderlineStatusAsync(line, OrderOrderlineStatus.Received);
        Assert.Equal("0,2,0", Sql("SELECT ReceivedCount || ',' || InMakingCount || ',' || CompletedCount FROM zKitchenAppOrderlinesStatus"));

        // Received holds nothing any more, so a second move out of it is refused.
        line.Status = OrderOrderlineStatus.Completed;
        await DBQueries.StatusService.RecordOrderlineStatusAsync(line, OrderOrderlineStatus.Received);
        Assert.Equal("0,2,0", Sql("SELECT ReceivedCount || ',' || InMakingCount || ',' || CompletedCount FROM zKitchenAppOrderlinesStatus"));

        // A move from the stage that actually holds the items succeeds and stamps the completion
        // time.
        await DBQueries.StatusService.RecordOrderlineStatusAsync(line, OrderOrderlineStatus.InMaking);
        Assert.Equal("0,0,2", Sql("SELECT ReceivedCount || ',' || InMakingCount || ',' || CompletedCount FROM zKitchenAppOrderlinesStatus"));
        Assert.NotNull(Sql("SELECT CompletedTimestamp FROM zKitchenAppOrderlinesStatus"));

        // A line the POS still has is not cancelled.
        line.Status = OrderOrderlineStatus.Canceled;
        await DBQueries.StatusService.RecordOrderlineStatusAsync(line, OrderOrderlineStatus.Completed);
        Assert.Equal(0L, Convert.ToInt64(Sql("SELECT CanceledCount FROM zKitchenAppOrderlinesStatus")));
    }

    [Fact]
    public void Order_status_is_inserted_once_and_updated_only_on_change()
    {
        // The first record inserts a row. A second record with the same status leaves the row
        // untouched, including its back-dated ActionTimeStamp.
        var order = new OrderModel { OrderID = 1, Status = OrderOrderlineStatus.Received };
        DBQueries.OrderStatusRecord(order);
        Sql("UPDATE zKitchenAppOrdersStatus SET ActionTimeStamp = '2000-01-01 00:00:00.000'");
        DBQueries.OrderStatusRecord(order);
        Assert.Equal(1, Sql("SELECT COUNT(*) FROM zKitchenAppOrdersStatus"));
        Assert.Equal("2000-01-01 00:00:00.000", Sql("SELECT CAST(ActionTimeStamp AS TEXT) FROM zKitchenAppOrdersStatus"));

        // A status change updates the numeric status, its name and the timestamp.
        order.Status = OrderOrderlineStatus.InMaking;
        DBQueries.OrderStatusRecord(order);
        Assert.Equal("1,InMaking", Sql("SELECT Status || ',' || StatusDescription FROM zKitchenAppOrdersStatus"));
        Assert.NotEqual("2000-01-01 00:00:00.000", Sql("SELECT CAST(ActionTimeStamp AS TEXT) FROM zKitchenAppOrdersStatus"));
    }

    [Fact]
    public void Employees_come_from_time_registrations_or_from_the_employee_list()
    {
        var repository = new EmployeeRepository(new DatabaseContext(), new FileLogger<EmployeeRepository>());

        // Kari has an open time registration and Ola a finished one, so only Kari is active, and
        // Ola carries a stop time.
        var clocked = repository.GetEmployeesRaw();
        Assert.True(clocked.Single(x => x.Name == "Kari").Active);
        Assert.False(clocked.Single(x => x.Name == "Ola").Active);
        Assert.NotNull(clocked.Single(x => x.Name == "Ola").StopTime);

        // Someone is clocked in, but no one listed is employed: everyone active is listed.
        Sql("UPDATE Employees SET EmploymentStatus = @p0", 1);
        Assert.Equal(2, repository.GetEmployeesRaw().Count);

        // With no one clocked in during the last month, everyone active is listed.
        Sql("UPDATE TimeRegistrations SET StopTime = StartTime");
        // Every registration now ends when it starts, so no one counts as clocked in, and the
        // employees come back active with no start time.
        Assert.All(repository.GetEmployeesRaw(), x => Assert.True(x.Active && x.StartTime == default));
        // With the time registration table gone, both employees are still listed.
        Sql("DROP TABLE TimeRegistrations");
        Assert.Equal(2, repository.GetEmployeesRaw().Count);
    }

    [Fact]
    public void Messages_are_written_listed_within_the_hour_and_marked_done()
    {
        // Messages are kept per department, and this test uses department 1.
        Settings.Default.DepartmentNo = "1";
        DBQueries.WriteMessageToDB("4", "Mer brød", MessageRecipient.Waiter);
        // A message two hours old is inserted directly, and GetMessages returns only the one
        // written within the hour.
        Sql("INSERT INTO zKitchenAppInternalMessages (DepartmentNo, TableRef, Message, Status, StatusDescription, MessageTimestamp) " +
            "VALUES ('1', '5', 'Gammel', 0, 'Kitchen', DATEADD(HOUR, -2, GETDATE()))");

        var message = Assert.Single(DBQueries.GetMessages());
        Assert.Equal(("4", "Mer brød", MessageRecipient.Waiter), (message.TableRef, message.Message, message.Recipient));

        // Once marked Completed, the message is no longer listed.
        DBQueries.Messaging.UpdateMessageStatus(message.ID, MessageRecipient.Completed);
        Assert.Empty(DBQueries.GetMessages());
    }

    [Fact]
    public void Orderline_rules_take_saved_settings_and_saving_writes_the_sort_order()
    {
        // Saved settings are JSON entries keyed by rule ID. Here rule 2 is left out, with kitchen
        // and waiter estimates of 25 and 4 minutes.
        Settings.Default.OrderlineRuleSettings =
            "[{\"ID\":2,\"Include\":false,\"SortOrder\":2,\"KitchenTime\":25,\"WaiterTime\":4}]";
        var service = new OrderlineRuleService(new OrderlineRuleRepository(new FileLogger<OrderlineRuleRepository>()), new FileLogger<OrderlineRuleService>());

        var rules = service.GetOrderlineRules();
        Assert.Equal(new[] { 1, 2, 3 }, rules.Select(x => x.ID));
        Assert.Equal((false, 25, 4), (rules[1].Include, rules[1].KitchenEstimatedTime, rules[1].WaiterEstimatedTime));
        // Rule 1 has no saved entry and comes back included with first priority.
        Assert.Equal((true, Priority.First), (rules[0].Include, rules[0].Priority));
        // Lines of the left-out mains are not shown: order 12 has nothing else for the kitchen.
        GlobalVariables.InitOrderlineRules();
        PollFeed();
        Assert.Equal(new[] { 3, 5 }, Order(2).Orderlines.Select(x => x.OrderlineID));
        Assert.DoesNotContain(KitchenComHandler.OrderList, x => x.OrderID == 1);

        // Saving writes the new sort order to the OrderlineRules table. Reading back still gives
        // three rules, with the left-out rule 2 still among them.
        rules[2].SortOrder = 7;
        service.SaveOrderlineRules(rules);
        Assert.Equal(7, Sql("SELECT SortOrder FROM OrderlineRules WHERE OrderLineRuleID = 3"));
        Assert.Equal(3, service.GetOrderlineRules().Count(x => x.Include || x.ID == 2));
        Assert.Equal(7, service.GetOrderlineRules()[2].SortOrder);
    }
}
