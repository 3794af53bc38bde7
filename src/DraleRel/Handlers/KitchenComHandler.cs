/*
 * Keeps the kitchen screen's shared order, employee and message lists in step with the database,
 * and refreshes the per-orderline timers and action stages shown on screen. InitKitchenComHandler
 * must run once on the UI thread: it captures that thread's synchronization context, loads the
 * current orders, and starts two background workers. One worker polls the database every few
 * seconds, patching orders, employees and messages and retiring finished or canceled orders; the
 * other recomputes display timers at an interval that grows with the number of unclaimed orders.
 * Most changes to bound objects are marshalled through UIThread. A WinForms retry timer restarts a
 * worker that finishes without being cancelled.
 */
using System.ComponentModel;
using System.Windows.Forms;
using DraleRel.Extentions;
using DraleRel.Models;
using DraleRel.Services.Orders;

namespace DraleRel.Handlers
{
    public class KitchenComHandler
    {
        /// <summary>
        /// Shared by both workers and the UI; the workers read it directly, while RemoveOrders adds
        /// its removals through UIThread.Send so the bound list changes on the UI thread.
        /// </summary>
        public static BindingList<OrderModel> OrderList { get; set; } = new BindingList<OrderModel>();
        public static BindingList<EmployeeModel> EmployeeList { get; set; } = new BindingList<EmployeeModel>();
        /// <summary>
        /// Plain list filled by UpdateMessagesList on the database worker; an entry leaves it once
        /// a later poll reports its recipient as Completed.
        /// </summary>
        public static List<InternalMessagesModel> MessageList { get; set; } = new List<InternalMessagesModel>();
        /// <summary>
        /// Set in InitKitchenComHandler from SynchronizationContext.Current and null until then, so
        /// every Send or Post below needs initialization to have run first.
        /// </summary>
        public static SynchronizationContext? UIThread { get; set; }
        public static BackgroundWorker? DisplayTimerUpdateBGW { get; set; }
        public static BackgroundWorker? DatabaseCommunicationBGW { get; set; }
        public static bool BackofficeEnabled { get; set; } = false;

        private static ConnectionStatusHandler _connectionStatus = new ConnectionStatusHandler()
        {
            IsOnline = false
        };

        public static ConnectionStatusHandler ConnectionStatus
        {
            get => _connectionStatus;
            set => _connectionStatus = value;
        }

        /// <summary>
        /// started makes InitKitchenComHandler run once; timerStart is shared by both workers, so
        /// the 6-second startup sleep is skipped by any worker run after one of them has set it.
        /// </summary>
        private static bool started = false;
        private static bool timerStart = false;
        private static OrderService _orderService = new OrderService();
        /// <summary>
        /// Sleep in milliseconds between display-timer passes, recomputed on each pass from the
        /// count of unclaimed orders.
        /// </summary>
        private static int threadSleepTimer = 2000;

        /// <summary>
        /// WinForms timer, so Tick runs on the UI thread; created disabled and armed only by
        /// Backgroundworkers_RunWorkerCompleted.
        /// </summary>
        private static System.Windows.Forms.Timer retryTimer;

        /// <summary>
        /// Send blocks the calling thread until the action has run on the UI thread.
        /// </summary>
        public static void RunOnUIThread(Action action) => UIThread.Send(_ => action(), null);

        public static void InitKitchenComHandler()
        {
            if (started)
                return;
            started = true;
            // Current is the WinForms context only when this is called from the UI thread;
            // BackgroundWorker also raises RunWorkerCompleted through the context of the thread
            // that calls RunWorkerAsync.
            UIThread = SynchronizationContext.Current;
            Logger.Start();
            // A failed initial load is only logged; the database worker's loop fetches and patches
            // the orders again on its own schedule.
            try
            {
                var currentOrders = _orderService.GetOrdersFromDb();
                _orderService.PatchOrders(currentOrders, OrderList, UIThread);
            }
            catch (Exception ex)
            {
                Logger.ExceptionLogger("Failed to GetOrders/PatchOrders when Initializing the KitchenComHandler", ex);
            }

            DisplayTimerUpdateBGW = new BackgroundWorker();
            DisplayTimerUpdateBGW.WorkerSupportsCancellation = true; //Informing .net that we can stop after we are done with this BGW
            DisplayTimerUpdateBGW.DoWork += DisplayUpdateBackgroundWorker_DoWork!;
            // Both workers share this completion handler, which arms retryTimer unless the run was
            // cancelled.
            DisplayTimerUpdateBGW.RunWorkerCompleted += Backgroundworkers_RunWorkerCompleted!;
            DisplayTimerUpdateBGW.RunWorkerAsync();

            DatabaseCommunicationBGW = new BackgroundWorker();
            DatabaseCommunicationBGW.WorkerSupportsCancellation = true; //Informing .net that we can stop after we are done with this BGW
            DatabaseCommunicationBGW.DoWork += DatabaseCommunicationBGW_DoWork!;
            DatabaseCommunicationBGW.RunWorkerCompleted += Backgroundworkers_RunWorkerCompleted!;
            DatabaseCommunicationBGW.RunWorkerAsync();

            // RunWorkerCompleted is posted to the UI context, so it cannot run before this method
            // returns and the timer exists.
            retryTimer = new System.Windows.Forms.Timer()
            {
                Enabled = false,
                Interval = 5000
            };
            retryTimer.Tick += RetryTimer_Tick!;
        }

        /// <summary>
        /// Restarts whichever worker is idle; the IsBusy checks matter because RunWorkerAsync
        /// throws InvalidOperationException on a worker that is still running. A successful
        /// database restart stops the timer at once, and the check at the end also stops it when
        /// both workers are running.
        /// </summary>
        private static void RetryTimer_Tick(object sender, EventArgs e)
        {
            if (!DatabaseCommunicationBGW.IsBusy)
            {
                try
                {
                    DatabaseCommunicationBGW.RunWorkerAsync();
                    retryTimer.Stop();
                    retryTimer.Enabled = false;
                    Logger.GeneralLogger("DatabaseCommunicationBGW worker har restartet");
                }
                catch (Exception ex)
                {
                    Logger.ExceptionLogger("Failed to restart DatabaseCommunicationBGW", ex);
                }
            }
            if (!DisplayTimerUpdateBGW.IsBusy)
            {
                try
                {
                    DisplayTimerUpdateBGW.RunWorkerAsync();
                    Logger.GeneralLogger("DisplayTimerUpdateBGW worker har restartet");
                }
                catch (Exception ex)
                {
                    Logger.ExceptionLogger("Failed to restart DisplayTimerUpdateBGW", ex);
                }
            }

            if (DatabaseCommunicationBGW.IsBusy && DisplayTimerUpdateBGW.IsBusy)
            {
                retryTimer.Stop();
                retryTimer.Enabled = false;
            }
        }

        /// <summary>
        /// Every worker that finished without being cancelled starts the retry timer, which restarts
        /// it; a cancelled worker stays stopped.
        /// </summary>
        private static void Backgroundworkers_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled) //Closing down worker if we encounter continuous problems
            {
                (sender as BackgroundWorker).CancelAsync();
                return;
            }

            // Reached when DoWork returned without setting e.Cancel, for example when an exception
            // escaped outside the loop's try block; the timer then retries every 5 seconds.
            Logger.GeneralLogger("RetryTimer started");
            retryTimer.Enabled = true;
            retryTimer.Start();
        }

        /// <summary>
        /// Polls until cancellation is requested: about every 2 seconds normally and 5 seconds
        /// after an error, which is logged and does not end the loop.
        /// </summary>
        private static void DatabaseCommunicationBGW_DoWork(object sender, DoWorkEventArgs e)
        {
            if (!timerStart)
            {
                Thread.Sleep(6000);
                timerStart = true;
            }

            while (DatabaseCommunicationBGW.CancellationPending == false)
            {
                try
                {
                    var dbOrderList = _orderService.GetOrdersFromDb();

                    // An empty database result with orders still on screen marks all of them
                    // Canceled; for example, 0 rows from the database and 3 local orders gives 3
                    // Canceled orders, which RemoveOrders later in this same pass removes and
                    // writes back line by line.
                    if (dbOrderList.Count > 0)
                    {
                        _orderService.PatchOrders(dbOrderList, OrderList, UIThread);
                    }

                    else if (dbOrderList.Count == 0 && OrderList.Count > 0)
                    {
                        for (int i = 0; i < OrderList.Count; i++)
                        {
                            // Send is synchronous, so the lambda runs before i increments and the
                            // captured index is the current one.
                            UIThread.Send(_ =>
                            {
                                OrderList[i].Status = OrderOrderlineStatus.Canceled;
                            }, null);
                        }
                    }

                    // Employees and messages are merged only when the query returns rows, so an
                    // empty result leaves both lists unchanged.
                    var employees = DraleRel.DBUtilities.DBQueries.GetEmployees();
                    if (employees.Count > 0)
                        UpdateEmployeesList(employees);

                    var messages = DraleRel.DBUtilities.DBQueries.GetMessages();
                    if (messages.Count > 0)
                        UpdateMessagesList(messages);

                    // Runs after patching so the statuses set above are acted on in the same pass.
                    RemoveOrders();
                    Thread.Sleep(2000);
                }
                catch (Exception ex)
                {
                    Logger.ExceptionLogger("DatabaseBGW feilet", ex);
                    Thread.Sleep(5000);
                }
            }
            Logger.GeneralLogger("Database kommunikasjonen stoppet");
            // The loop only ends on a pending cancellation; setting e.Cancel makes
            // RunWorkerCompleted see Cancelled and leave the retry timer off.
            if (DatabaseCommunicationBGW.CancellationPending)
                e.Cancel = true;
        }


        private static void DisplayUpdateBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {

            if (!timerStart)
            {
                Thread.Sleep(6000);
                timerStart = true;
            }

            // Each pass recomputes the sleep, refreshes timers and sleeps; errors are logged and
            // followed by a 5-second pause.
            while (DisplayTimerUpdateBGW.CancellationPending == false)
            {
                try
                {
                    // Counts orders, not orderlines, whose status is anything but Claimed.
                    int orderLineCount = OrderList.Count(x => x.Status != OrderOrderlineStatus.Claimed);

                    // Maps the count to the sleep: under 10 gives 1000 ms, 10 to 19 gives 2000, 20
                    // to 29 gives 3000, 30 or more gives 5000; for example 25 unclaimed orders
                    // give 3000 ms.
                    if (orderLineCount >= 20)
                    {
                        if (orderLineCount >= 30)
                        {
                            threadSleepTimer = 5000;
                        }
                        else
                        {
                            threadSleepTimer = 3000;
                        }
                    }
                    else
                    {
                        if (orderLineCount >= 10)
                        {
                            threadSleepTimer = 2000;
                        }
                        else
                        {
                            threadSleepTimer = 1000;
                        }
                    }

                    UpdateDisplayTimer();

                    Thread.Sleep(threadSleepTimer);
                }
                catch (Exception ex)
                {
                    Logger.ExceptionLogger("Timer BGW has stopped working", ex);
                    Thread.Sleep(5000);
                }
            }

            if (DisplayTimerUpdateBGW.CancellationPending)
                e.Cancel = true;
        }

        /// <summary>
        /// Walks OrderList by index on the worker thread, skipping Claimed orders, and updates only
        /// lines whose ruleset step has been reached or whose priority is Other. Every unclaimed
        /// order is then passed to ProcessCompletedOrders.
        /// </summary>
        private static void UpdateDisplayTimer()
        {
            if (OrderList.Count == 0) return;

            for (int i = 0; i < OrderList.Count; i++)
            {
                var order = OrderList[i];
                if (order.Status != OrderOrderlineStatus.Claimed)
                {
                    var orderlines = order.Orderlines;
                    for (int j = 0; j < orderlines.Count; j++)
                    {
                        var ol = orderlines[j];
                        // Relies on the enum order: any status at or after Claimed counts as done,
                        // and Awaiting lines have no running timer.
                        if (ol.Status >= OrderOrderlineStatus.Claimed || ol.Status == OrderOrderlineStatus.Awaiting)
                            continue;

                        if (ol.OrderlineRuleset.Priority <= order.CurrentStep || ol.OrderlineRuleset.Priority == Priority.Other)
                        {
                            string displayTimer = CalculateDisplayTimerValue(ol);
                            // Post does not block the worker, and posting only on a changed string
                            // keeps the UI from being notified when nothing changed.
                            if (ol.DisplayTimer != displayTimer)
                            {
                                UIThread.Post(_ =>
                                {
                                    ol.DisplayTimer = displayTimer;
                                }, null);
                            }

                            // ActionRequired is set on this worker thread directly, not through
                            // UIThread.
                            UpdateDisplayTimerActionRequired(ol);
                        }
                    }
                    ProcessCompletedOrders(order);
                }
            }
        }

        // Calculate the display timer value for an orderline
        private static string CalculateDisplayTimerValue(OrderlineModel ol)
        {
            // An open line measures from receipt to now; a completed one measures from receipt to
            // completion.
            TimeSpan ts = ol.OrderlineCompletedTimeStamp == null ?
                          DateTime.Now - ol.OrderlineReceivedTimeStamp :
                          (ol.OrderlineCompletedTimeStamp - ol.OrderlineReceivedTimeStamp).Value;

            if (ol.OrderlineCompletedTimeStamp != null)
            {
                // For a completed line shows time since completion, a line break, then the cooking
                // time in brackets; received 12:00:00, completed 12:07:30 and now 12:09:00 gives "
                // 01:30 \n(07:30)". The mm format shows only the minutes component, so 1 h 05 min
                // 12 s reads 05:12.
                return $" {(DateTime.Now - ol.OrderlineCompletedTimeStamp)?.ToString("mm\\:ss")} \n({ts.ToString("mm\\:ss")})";
            }
            return ts.ToString("mm\\:ss");
        }

        // Update the action required for an orderline based on the timer
        private static void UpdateDisplayTimerActionRequired(OrderlineModel ol)
        {
            // Within one minute of the last action the line drops back to Stage0. After that, an
            // open Stage0 line becomes Stage3 once the minutes since receipt exceed
            // KitchenEstimatedTime; with an estimate of 10, 10.5 minutes elapsed is enough.
            if ((DateTime.Now - ol.LastActionPreformedTimeStamp).TotalMinutes > 1.0)
            {
                if (ol.OrderlineCompletedTimeStamp == null && ol.ActionRequired == ActionRequired.Stage0)
                {
                    if ((DateTime.Now - ol.OrderlineReceivedTimeStamp).TotalMinutes > ol.OrderlineRuleset.KitchenEstimatedTime)
                    {
                        ol.ActionRequired = ActionRequired.Stage3;
                    }
                }

                if (ol.OrderlineCompletedTimeStamp != null)
                {
                    TimeSpan? ts = DateTime.Now - ol.OrderlineCompletedTimeStamp;
                    // Whole minutes since completion, truncated; 4 min 50 s gives 4.
                    int actionTime = (int)ts.Value.TotalMinutes;

                    // A positive WaiterEstimatedTime acts as a single threshold: with 4,
                    // actionTime 4 or more gives Stage3 and anything less gives Stage0.
                    if (ol.OrderlineRuleset.WaiterEstimatedTime > 0)
                    {
                        if (actionTime >= ol.OrderlineRuleset.WaiterEstimatedTime)
                        {
                            if (ol.ActionRequired != ActionRequired.Stage3)
                                ol.ActionRequired = ActionRequired.Stage3;

                            return;
                        }
                        else if (actionTime < ol.OrderlineRuleset.WaiterEstimatedTime)
                        {
                            if (ol.ActionRequired != ActionRequired.Stage0)
                                ol.ActionRequired = ActionRequired.Stage0;

                            return;
                        }
                    }
                    else
                    {
                        // Without a waiter estimate the ActionStages table decides; an exact key
                        // that already matches the current stage ends the method early.
                        if (GlobalVariables.ActionStages.TryGetValue(actionTime, out ActionRequired newValue))
                        {
                            if (newValue == ol.ActionRequired)
                            {
                                return; // Exit if the action required is the same
                            }
                        }

                        // Picks the largest key not above actionTime; if the keys were 0, 3 and 6,
                        // actionTime 4 would select the stage stored under 3.
                        int maxKey = GlobalVariables.ActionStages.Keys.Where(x => actionTime >= x).Max();


                        if (GlobalVariables.ActionStages.TryGetValue(maxKey, out ActionRequired getValue))
                        {
                            if (ol.ActionRequired != getValue)
                            {
                                ol.ActionRequired = getValue;
                            }
                        }

                        else if (ol.ActionRequired != ActionRequired.Stage3)
                        {
                            ol.ActionRequired = ActionRequired.Stage3;
                            return;
                        }
                    }
                }
            }
            else
            {
                if (ol.ActionRequired != ActionRequired.Stage0)
                    ol.ActionRequired = ActionRequired.Stage0;
            }
        }

        // Process completed orders and update their status
        private static void ProcessCompletedOrders(OrderModel order)
        {
            // Applies only when the setting for running without the waiter view is on and the
            // order is Completed. The timeout is the configured seconds, or 8 when that setting is
            // zero or less; for example, a zero setting and completion 10 seconds ago gives 10 >
            // 8, so the order is claimed.
            if (Properties.Settings.Default.WithoutWaiterView && order.Status == OrderOrderlineStatus.Completed)
            {
                // A null result makes the comparison below false, so the order is left alone.
                double? seconds = (DateTime.Now - order?.CompletedTimeStamp)?.TotalSeconds;
                double timeOut = Properties.Settings.Default.RemoveOrdersWhenWithoutWaiterscreenTimerInSec > 0 ? Properties.Settings.Default.RemoveOrdersWhenWithoutWaiterscreenTimerInSec : 8;

                if (seconds > timeOut)
                {
                    foreach (var orderline in order.Orderlines)
                    {
                        // The old status is read before the UI-thread change so the database
                        // update receives the line's previous status.
                        var oldStatus = orderline.Status;
                        UIThread.Send(_ =>
                        {
                            orderline.Status = OrderOrderlineStatus.Claimed;
                        }, null);

                        DraleRel.DBUtilities.DBQueries.OrderlinesStatusUpdate(orderline, oldStatus);
                    }

                    UIThread.Send(_ =>
                    {
                        order.Status = OrderOrderlineStatus.Claimed;
                    }, null);

                    DraleRel.DBUtilities.DBQueries.OrderStatusRecord(order);
                }
            }
        }

        /// <summary>
        /// For each order: claim it after the completion timeout, claim it when all its lines are
        /// done, then collect Canceled orders and Claimed orders of OrderType 1 or 3. The collected
        /// orders leave the bound list in one UI call, and only afterwards get their database
        /// writes, puck signal or text message.
        /// </summary>
        private static void RemoveOrders()
        {
            List<OrderModel> toBeRemoved = new List<OrderModel>();
            foreach (var item in OrderList)
            {
                if (Properties.Settings.Default.WithoutWaiterView && item.Status == OrderOrderlineStatus.Completed)
                {
                    if (item.CompletedTimeStamp.AddSeconds(Properties.Settings.Default.RemoveOrdersWhenWithoutWaiterscreenTimerInSec > 0 ? Properties.Settings.Default.RemoveOrdersWhenWithoutWaiterscreenTimerInSec : 8) < DateTime.Now)
                    {
                        // The bound order and lines change on the UI thread, as in ProcessCompletedOrders.
                        UIThread.Send(_ => item.Status = OrderOrderlineStatus.Claimed, null);
                        DraleRel.DBUtilities.DBQueries.OrderStatusRecord(item!);
                        foreach (var orderLine in item.Orderlines)
                        {
                            var oldOrderlineStatus = orderLine.Status;
                            UIThread.Send(_ => orderLine.Status = OrderOrderlineStatus.Claimed, null);
                            DraleRel.DBUtilities.DBQueries.OrderlinesStatusUpdate(orderLine, oldOrderlineStatus);
                        }

                    }
                }


                // All returns true for an order with no lines, so such an order is marked Claimed
                // here.
                if (item.Orderlines.All(x => x.Status >= OrderOrderlineStatus.Claimed))
                {
                    if (item.Status != OrderOrderlineStatus.Claimed)
                    {
                        // Unlike the block above, this status change happens on the worker thread.
                        item.Status = OrderOrderlineStatus.Claimed;
                        DraleRel.DBUtilities.DBQueries.OrderStatusRecord(item!);
                    }
                }

                // Claimed orders of any other OrderType stay in OrderList.
                if (item.Status == OrderOrderlineStatus.Canceled || (item.Status == OrderOrderlineStatus.Claimed && (item.OrderType == 1 || item.OrderType == 3)))
                {
                    toBeRemoved.Add(item);
                }
            }

            // Removal is collected first and done afterwards because removing from OrderList while
            // the foreach enumerates it would throw; one Send applies all removals together.
            UIThread.Send(_ =>
            {
                foreach (var order in toBeRemoved)
                {
                    OrderList.Remove(order);
                }
            }, null);

            foreach (var order in toBeRemoved)
            {
                if (order.Status == OrderOrderlineStatus.Canceled)
                {
                    foreach (var orderLine in order.Orderlines)
                    {
                        var oldOrderlineStatus = orderLine.Status;
                        // The ticket stays bound until the screen's next refresh.
                        UIThread.Send(_ => orderLine.Status = OrderOrderlineStatus.Canceled, null);
                        DraleRel.DBUtilities.DBQueries.OrderlinesStatusUpdate(orderLine, oldOrderlineStatus);
                    }
                }

                // Runs only when pucks are enabled and OrderRef parses as an integer, so "17"
                // sends 17 while "A17" is skipped. Setting NotifiedFinishedOrder here also makes
                // the text-message check below fail for the same order.
                if (Properties.Settings.Default.PucksEnabled && !order.NotifiedFinishedOrder && order.Status == OrderOrderlineStatus.Claimed && int.TryParse(order.OrderRef, out int puckValue))
                {
                    SerialPortComHandler.SendMessage(puckValue);
                    order.NotifiedFinishedOrder = true;
                    // The flag is saved so a later pass over the same order does not signal again.
                    DraleRel.DBUtilities.DBQueries.OrderStatusRecord(order);
                }

                // Automatic text messages go to claimed orders only, and are skipped when manual
                // sending is on or no password is set.
                if (order.Status == OrderOrderlineStatus.Claimed && Properties.Settings.Default.CustomerSMSEnabled && !string.IsNullOrWhiteSpace(Properties.Settings.Default.CustomerSMSPassword) && !order.NotifiedFinishedOrder && !Properties.Settings.Default.ManualSMSSending)
                {
                    if (!string.IsNullOrWhiteSpace(order.DeliveryPhone))
                    {
                        // Fire and forget: the task is not awaited, so the log line below is
                        // written when sending starts, not when it succeeds, and any failure
                        // inside the task is not seen here.
                        _ = Task.Run(async () => await SMSService.SendSMS(order));

                        Logger.GeneralLogger($"SMS for order {order.OrderID} ble sendt.");
                    }
                    else
                    {
                        Logger.GeneralLogger($"Kunne ikke sende SMS for ordre {order.OrderID}, mangler telefonnummer");
                    }

                    // The flag is also set when the phone number is missing, so that order is not
                    // tried again.
                    order.NotifiedFinishedOrder = true;
                    DraleRel.DBUtilities.DBQueries.OrderStatusRecord(order);
                }
            }
        }

        /// <summary>
        /// Acts only on a Received order: every line at or before Received moves to InMaking and is
        /// saved with its old status, then the order itself. List events are off during the loop,
        /// and all changes are made on the calling thread.
        /// </summary>
        public static void StartOrder(OrderModel order)
        {
            if (order.Status == OrderOrderlineStatus.Received)
            {
                order.Orderlines.RaiseListChangedEvents = false;
                foreach (var orderline in order.Orderlines)
                {
                    if (orderline.Status <= OrderOrderlineStatus.Received)
                    {
                        var oldStatus = orderline.Status;
                        orderline.Status = OrderOrderlineStatus.InMaking;
                        DraleRel.DBUtilities.DBQueries.OrderlinesStatusUpdate(orderline, oldStatus);
                    }
                }
                order.Status = OrderOrderlineStatus.InMaking;
                order.Orderlines.RaiseListChangedEvents = true;
                DraleRel.DBUtilities.DBQueries.OrderStatusRecord(order);
            }
        }

        /// <summary>
        /// An orderline is identified by OrderlineID together with Status, so a status change shows
        /// up as one entry in the exclusive-new list and one in the removed list.
        /// UpdateStatusForExistingOrderlines runs first and pairs such entries, so they are not
        /// added and removed as separate lines afterwards. List events stay off throughout, and a
        /// single ResetBindings follows in finally.
        /// </summary>
        public static void UpdateOrderlines(BindingList<OrderlineModel> newOrderlines, BindingList<OrderlineModel> existingOrderlines)
        {
            bool changesOccurred = false;
            try
            {
                existingOrderlines.RaiseListChangedEvents = false;

                // Get new orderlines that do not exist in the existing orderlines
                var exclusiveNewOrderlines = GetExclusiveNewOrderlines(newOrderlines, existingOrderlines);

                // Get existing orderlines that are not canceled and don't exist in the new orderlines
                var removedOrderlines = GetRemovedOrderlines(newOrderlines, existingOrderlines);

                // Update the status for existing orderlines
                UpdateStatusForExistingOrderlines(exclusiveNewOrderlines, removedOrderlines, ref changesOccurred);

                // Add new orderlines
                AddNewOrderlines(exclusiveNewOrderlines, existingOrderlines, ref changesOccurred);

                // Remove old orderlines
                RemoveOldOrderlines(removedOrderlines, existingOrderlines, ref changesOccurred);

                // Update group orderlines
                UpdateOrderlinesGroups(newOrderlines, existingOrderlines, ref changesOccurred);
            }
            catch (Exception ex)
            {
                Logger.ExceptionLogger("UpdateOrderlines", ex);
            }
            finally
            {
                existingOrderlines.RaiseListChangedEvents = true;
                if (changesOccurred) // Only reset bindings if changes occurred
                {
                    existingOrderlines.ResetBindings();
                }
            }
        }

        // Helper method to get new orderlines that do not exist in the existing orderlines
        private static List<OrderlineModel> GetExclusiveNewOrderlines(BindingList<OrderlineModel> newOrderlines, BindingList<OrderlineModel> existingOrderlines)
        {
            // A line whose ID exists with a different status still counts as new here.
            return newOrderlines.Where(newOl => !existingOrderlines.Any(existingOl => newOl.OrderlineID == existingOl.OrderlineID && newOl.Status == existingOl.Status)).ToList();
        }

        // Helper method to get existing orderlines that are not canceled
        // and don't exist in the new orderlines
        private static List<OrderlineModel> GetRemovedOrderlines(BindingList<OrderlineModel> newOrderlines, BindingList<OrderlineModel> existingOrderlines)
        {
            // Canceled existing lines never count as removed, so they remain in the list.
            return existingOrderlines.Where(existingOl =>
                        !newOrderlines.Any(newOl => existingOl.OrderlineID == newOl.OrderlineID && existingOl.Status == newOl.Status)
                        && existingOl.Status != OrderOrderlineStatus.Canceled).ToList();
        }

        // Helper method to update the status for existing orderlines
        private static void UpdateStatusForExistingOrderlines(List<OrderlineModel> exclusiveNewOrderlines, List<OrderlineModel> removedOrderlines, ref bool changesOccurred)
        {
            if (exclusiveNewOrderlines.Any() && removedOrderlines.Any())
            {
                for (int i = removedOrderlines.Count - 1; i >= 0; i--)
                {
                    var previousStatusOrderline = removedOrderlines[i];
                    var newStatusOrderline = exclusiveNewOrderlines.FirstOrDefault(x => x.OrderlineID == previousStatusOrderline.OrderlineID && x.Count == previousStatusOrderline.Count);

                    if (newStatusOrderline != null)
                    {
                        // A line flagged IsModified keeps its local status: the incoming one is
                        // dropped once and the flag cleared, so a later poll that still differs is
                        // applied normally.
                        if (previousStatusOrderline.IsModified)
                        {
                            exclusiveNewOrderlines.Remove(newStatusOrderline);
                            removedOrderlines.Remove(previousStatusOrderline);
                            previousStatusOrderline.IsModified = false;
                        }
                        else
                        {
                            // Completed and InMaking copy the completion stamp; Claimed stores the
                            // claimed stamp in the same field.
                            if (newStatusOrderline.Status == OrderOrderlineStatus.Completed || newStatusOrderline.Status == OrderOrderlineStatus.InMaking)
                            {
                                previousStatusOrderline.OrderlineCompletedTimeStamp = newStatusOrderline.OrderlineCompletedTimeStamp;
                            }
                            if (newStatusOrderline.Status == OrderOrderlineStatus.Claimed)
                            {
                                previousStatusOrderline.OrderlineCompletedTimeStamp = newStatusOrderline.OrderlineClaimedTimeStamp;
                            }

                            UIThread.Send(state =>
                            {
                                previousStatusOrderline.Status = newStatusOrderline.Status;
                            }, null);

                            exclusiveNewOrderlines.Remove(newStatusOrderline);
                            removedOrderlines.Remove(previousStatusOrderline);
                            changesOccurred = true;
                        }
                    }
                }
            }
        }

        // Helper method to add new orderlines
        private static void AddNewOrderlines(List<OrderlineModel> exclusiveNewOrderlines, BindingList<OrderlineModel> existingOrderlines, ref bool changesOccurred)
        {
            foreach (var orderline in exclusiveNewOrderlines)
            {
                // Checked again against the live list so a second incoming entry with the same ID
                // and status, added by an earlier iteration, is skipped.
                if (!existingOrderlines.Any(x => x.OrderlineID == orderline.OrderlineID && x.Status == orderline.Status))
                {
                    // The received stamp is set to now, so the display timer counts from when this
                    // screen first added the line; it is saved with None as the previous status.
                    orderline.OrderlineReceivedTimeStamp = DateTime.Now;
                    UIThread.Send(state =>
                    {
                        existingOrderlines.Add(orderline);
                    }, null);

                    DraleRel.DBUtilities.DBQueries.OrderlinesStatusUpdate(orderline, OrderOrderlineStatus.None);
                    changesOccurred = true;
                }
            }
        }

        // Helper method to remove old orderlines
        private static void RemoveOldOrderlines(List<OrderlineModel> removedOrderlines, BindingList<OrderlineModel> existingOrderlines, ref bool changesOccurred)
        {
            // Lines that share an ID and whose counts add up to the total of that ID's lines at or
            // before Claimed are handled apart. Example: removed entries a and b with ID 9 and
            // counts 1 and 2, and existing ID-9 lines totalling 3: on a, two candidates remain, so
            // RemoveAll drops both from toBeRemoved; on b, none remain, so b is set Canceled and
            // saved. Neither is taken out of the list.
            if (removedOrderlines.Any())
            {
                var toBeRemoved = removedOrderlines.ToList();

                var repeatedOrderlines = toBeRemoved
                    .GroupBy(x => x.OrderlineID)
                    .Where(grp => grp.Count() > 1 && grp.ToList().Sum(y => y.Count) == existingOrderlines.Where(x => x.OrderlineID == grp.Key && x.Status <= OrderOrderlineStatus.Claimed).Sum(k => k.Count))
                    .SelectMany(a => a)
                    .ToList();

                foreach (var orderline in repeatedOrderlines)
                {
                    if (toBeRemoved.Count > 1)
                    {
                        toBeRemoved.RemoveAll(x => x.OrderlineID == orderline.OrderlineID && toBeRemoved.Count > 1);
                    }
                    else
                    {
                        var oldStatus = orderline.Status;
                        UIThread.Send(state => orderline.Status = OrderOrderlineStatus.Canceled, null);
                        DraleRel.DBUtilities.DBQueries.OrderlinesStatusUpdate(orderline, oldStatus);
                    }
                }

                // Whatever is left in toBeRemoved is taken out of the bound list, one UI call per
                // line.
                foreach (var orderline in toBeRemoved)
                {
                    UIThread.Send(state =>
                    {
                        existingOrderlines.Remove(orderline);
                    }, null);
                }

                changesOccurred = true;
            }
        }

        private static void UpdateOrderlinesGroups(BindingList<OrderlineModel> newOrderlines, BindingList<OrderlineModel> existingOrderlines, ref bool changesOccurred)
        {
            if (newOrderlines == null || existingOrderlines == null)
            {
                // Thrown before the try, so it reaches UpdateOrderlines, which logs it; the
                // ArgumentNullException catch below only covers the loop.
                throw new ArgumentNullException(newOrderlines == null ? nameof(newOrderlines) : nameof(existingOrderlines));
            }

            try
            {
                foreach (var newOrderline in newOrderlines)
                {
                    // Get new orderlines that do not exist in the existing list
                    var exclusiveNewOrderlines = newOrderlines
                        .Where(x => x.OrderlineID == newOrderline.OrderlineID
                                    && !existingOrderlines.Any(y => y.Equals(x)))
                        .ToList();

                    // Get existing orderlines with the same ID that differ from the new orderline
                    var removedOrderlines = existingOrderlines
                        .Where(x => x.OrderlineID == newOrderline.OrderlineID
                                    && !x.Equals(newOrderline))
                        .ToList();

                    if (removedOrderlines.Any() && exclusiveNewOrderlines.Any())
                    {
                        foreach (var existingOrderline in removedOrderlines)
                        {
                            var matchingOrderline = exclusiveNewOrderlines
                                .FirstOrDefault(x => x.OrderlineID == existingOrderline.OrderlineID
                                                     && x.Status == existingOrderline.Status);

                            if (matchingOrderline != null)
                            {
                                // The incoming count is compared with the sum over all existing
                                // same-ID lines in the removed set, not just this one.
                                decimal countDifference = matchingOrderline.Count -
                                                          removedOrderlines
                                                              .Where(x => x.OrderlineID == existingOrderline.OrderlineID)
                                                              .Sum(x => x.Count);

                                if (matchingOrderline.OrderlineID != 0)
                                {
                                    if (countDifference != 0)
                                    {
                                        DraleRel.DBUtilities.DBQueries.OrderlinesStatusUpdate(matchingOrderline, OrderOrderlineStatus.None);
                                        UIThread.Send(state =>
                                        {
                                            existingOrderline.Count = matchingOrderline.Count;
                                        }, null);
                                        changesOccurred = true;
                                    }
                                    // Alternatives are replaced only when the incoming ones are
                                    // non-null and differ in order or content.
                                    if (matchingOrderline.Alternatives != null &&
                                        !existingOrderline.Alternatives.SequenceEqual(matchingOrderline.Alternatives))
                                    {
                                        UIThread.Send(state =>
                                        {
                                            existingOrderline.Alternatives = matchingOrderline.Alternatives;
                                        }, null);
                                        changesOccurred = true;
                                    }
                                    // The ruleset is replaced only when its Priority differs;
                                    // other ruleset changes are not copied.
                                    if (existingOrderline.OrderlineRuleset?.Priority != matchingOrderline.OrderlineRuleset?.Priority)
                                    {
                                        UIThread.Send(state =>
                                        {
                                            existingOrderline.OrderlineRuleset = matchingOrderline.OrderlineRuleset;
                                        }, null);
                                        changesOccurred = true;
                                    }
                                    // The row version is copied on the worker thread and does not
                                    // mark a change, so on its own it triggers no ResetBindings.
                                    if (matchingOrderline.RowVersion != null &&
                                        !existingOrderline.RowVersion.SequenceEqual(matchingOrderline.RowVersion))
                                    {
                                        existingOrderline.RowVersion = matchingOrderline.RowVersion;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (ArgumentNullException ex)
            {
                Logger.ExceptionLogger("UpdateOrderlinesGroups null exception", ex);
            }
            catch (Exception ex)
            {
                // Rethrown to UpdateOrderlines, which logs it again and restores list events in
                // its finally block.
                Logger.ExceptionLogger("UpdateOrderlinesGroups", ex);
                throw;
            }
        }

        /// <summary>
        /// Matches by Id: unknown active employees are gathered and added in one batch, unknown
        /// inactive ones are ignored, and known ones take Active, StartTime and StopTime and are
        /// removed once inactive. Employees missing from the database result stay in the list.
        /// </summary>
        private static void UpdateEmployeesList(List<EmployeeModel> employees)
        {
            List<EmployeeModel> itemsToBeAdded = new List<EmployeeModel>();
            for (int i = 0; i < employees.Count; i++)
            {
                var employee = employees[i];
                var empl = EmployeeList.FirstOrDefault(x => x.Id == employee.Id);

                if (empl == null)
                {
                    if (employee.Active)
                        itemsToBeAdded.Add(employee);
                }
                else
                {
                    if (empl.Active != employee.Active || empl.StartTime != employee.StartTime || empl.StopTime != employee.StopTime)
                    {
                        empl.Active = employee.Active;
                        empl.StartTime = employee.StartTime;
                        empl.StopTime = employee.StopTime;
                    }

                    if (!empl.Active)
                    {
                        EmployeeList.Remove(empl);
                    }
                }
            }
            if (itemsToBeAdded.Count > 0)
            {
                // Events stay off during the batch add so bound controls get one ResetBindings
                // instead of a notification per employee.
                EmployeeList.RaiseListChangedEvents = false;
                EmployeeList.AddRange(itemsToBeAdded);
                EmployeeList.RaiseListChangedEvents = true;
                EmployeeList.ResetBindings();
            }
        }

        /// <summary>
        /// Matches by ID: unknown messages are added even if already Completed, known ones take the
        /// new recipient and are dropped once it is Completed. Messages missing from the database
        /// result remain in the list.
        /// </summary>
        private static void UpdateMessagesList(List<InternalMessagesModel> newMessages)
        {
            for (int i = 0; i < newMessages.Count; i++)
            {
                var message = newMessages[i];
                var source = MessageList.FirstOrDefault(x => x.ID == message.ID);
                if (source == null)
                {
                    MessageList.Add(message);
                }
                else
                {
                    if (source.Recipient != message.Recipient)
                    {
                        source.Recipient = message.Recipient;
                    }

                    if (source.Recipient == MessageRecipient.Completed)
                    {
                        MessageList.Remove(source);
                    }
                }
            }
        }
    }
}
