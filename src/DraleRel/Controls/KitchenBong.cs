/*
 * Kitchen ticket control that lets staff advance order line statuses by clicking grid rows or the
 * order reference button, colours rows by status, and rolls line statuses up into the order's
 * status. Clicks go through OnCellMouseUp or OnOrderRefMouseDown to a Change method that picks the
 * next status and hands it to ApplyOrderlineStatusChange. That method stamps the line, refreshes
 * its bound row, raises OrderlineStatusChanged and records the change without awaiting it. After
 * each click CheckOrderStatusAsync recomputes the order status. The handlers are wired in the
 * constructor and detached when the control is disposed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Extensions.Logging;
using DraleRel.Models;
using DraleRel.Models.Orders;
using DraleRel.Properties;
using DraleRel.Services.Orders;

namespace DraleRel.Controls
{
    public class KitchenBong : BaseBong
    {
        /// <summary>
        /// Records line and order status changes; each call here is either awaited inside an async
        /// handler or started and left unawaited.
        /// </summary>
        private readonly OrderStatusService _orderStatusService;
        private IContainer? components = null;

        /// <summary>
        /// Raised once for every line whose status ApplyOrderlineStatusChange sets, including each
        /// line claimed by OnSMSSent.
        /// </summary>
        public event EventHandler OrderlineStatusChanged;

        public KitchenBong(OrderModel order, ILogger<BaseBong> logger, OrderStatusService orderStatusService)
            : base(order, logger, false)
        {
            _orderStatusService = orderStatusService;
            DoubleBuffered = true;
            EnableKitchenInteractions();
        }

        #region Kitkchen Functions

        private void EnableKitchenInteractions()
        {
            OrderlinesDGV.CellMouseUp += OnCellMouseUp;
            OrderlinesDGV.RowPrePaint += OnRowPrePaint;
            OrderRefBtn.MouseDown += OnOrderRefMouseDown;
            Disposed += KitchenBong_Disposed;
            SMSSent += OnSMSSent;
        }

        /// <summary>
        /// When an SMS goes out, every line still before Claimed is claimed with no row passed, and
        /// then the order itself is raised to Claimed and recorded; an order already at Claimed or
        /// later is left as it is.
        /// </summary>
        private async void OnSMSSent(object? sender, EventArgs e)
        {
            foreach (OrderlineModel ol in Order.Orderlines.Where(x => x.Status < OrderOrderlineStatus.Claimed))
            {
                ApplyOrderlineStatusChange(ol, OrderOrderlineStatus.Claimed, ol.Status, null);
            }
            if (Order.Status < OrderOrderlineStatus.Claimed)
            {
                Order.Status = OrderOrderlineStatus.Claimed;
                await _orderStatusService.RecordOrderStatusAsync(Order);
            }
        }

        /// <summary>
        /// Detaches the four handlers added in EnableKitchenInteractions other than Disposed
        /// itself, so the grid, the button and SMSSent no longer call into this control.
        /// </summary>
        private void KitchenBong_Disposed(object? sender, EventArgs e)
        {
            OrderlinesDGV.CellMouseUp -= OnCellMouseUp;
            OrderlinesDGV.RowPrePaint -= OnRowPrePaint;
            OrderRefBtn.MouseDown -= OnOrderRefMouseDown;
            SMSSent -= OnSMSSent;
        }

        private void OnOrderRefMouseDown(object? sender, MouseEventArgs e)
        {
            // With no waiter view, a press on the reference claims a Completed order whose finish
            // was already notified, without touching its lines or rechecking the order.
            if (Settings.Default.WithoutWaiterView && Order.Status == OrderOrderlineStatus.Completed && Order.NotifiedFinishedOrder)
            {
                Order.Status = OrderOrderlineStatus.Claimed;
                _ = _orderStatusService.RecordOrderStatusAsync(Order);
                return;
            }

            bool rightClick = e.Button == MouseButtons.Right;
            foreach (DataGridViewRow row in OrderlinesDGV.Rows)
            {
                // Only real lines in the active rule group or an earlier one that are not past
                // Completed are advanced; header rows are skipped.
                if (row.DataBoundItem is OrderlineModel ol && ol is not OrderlineHeader && ol.OrderlineRuleId <= Order.ActiveOrderlineRule && ol.Status <= OrderOrderlineStatus.Completed)
                {
                    ChangeOrderlineStatusOrderRef(ol, rightClick, row);
                }
            }
            // Runs once after the whole batch of lines is updated, so the order status reflects
            // all of them; the task is not awaited.
            _ = CheckOrderStatusAsync();
        }

        private void OnCellMouseUp(object? sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex < 0) { return; }
            if (OrderlinesDGV.Rows[e.RowIndex].DataBoundItem is not OrderlineModel ol)
            {
                return;
            }
            if (ol is OrderlineHeader header)
            {
                ToggleOrderlineGroup(header);
                return;
            }

            // Claimed and Canceled lines are final for grid clicks; the other statuses cycle in
            // ChangeOrderlineStatusGridRow.
            if (ol.Status == OrderOrderlineStatus.Claimed || ol.Status == OrderOrderlineStatus.Canceled)
            {
                return;
            }

            ChangeOrderlineStatusGridRow(ol, e.Button == MouseButtons.Right, OrderlinesDGV.Rows[e.RowIndex]);
            _ = CheckOrderStatusAsync();
        }

        /// <summary>
        /// Flips the group's expanded flag, saves it in the list's ToggleState under the ruleset
        /// priority, and shows or hides every grid row whose item belongs to that group.
        /// </summary>
        private void ToggleOrderlineGroup(OrderlineHeader header)
        {
            if (OrderlinesDGV.DataSource is not GroupedBindingList list)
            {
                return;
            }
            header.IsToggled = !header.IsToggled;


            list.ToggleState[header.OrderlineRuleset.Priority] = header.IsToggled;

            // Binding is suspended while row visibility changes, because WinForms will not hide
            // the row at the currency manager's current position while it is bound.
            CurrencyManager cm = (CurrencyManager)BindingContext[OrderlinesDGV.DataSource];
            cm.SuspendBinding();

            for (int i = 1; i < OrderlinesDGV.Rows.Count; i++)
            {
                if (OrderlinesDGV.Rows[i].DataBoundItem is OrderlineModel ol && list.GroupedOrderlineDict[header.OrderlineRuleset.Priority].Contains(ol))
                {
                    OrderlinesDGV.Rows[i].Visible = header.IsToggled;
                }
            }

            cm.ResumeBinding();
            UpdateLayoutSize();
        }

        private void OnRowPrePaint(object? sender, DataGridViewRowPrePaintEventArgs e)
        {
            if (OrderlinesDGV.DataSource is not GroupedBindingList list)
            {
                return;
            }
            // The colour comes from the list item at the same index as the row; a null item leaves
            // the row's style unchanged.
            OrderlineModel? ol = list[e.RowIndex];
            if (ol == null)
            {
                return;
            }

            DataGridViewRow row = OrderlinesDGV.Rows[e.RowIndex];
            Color backColor = GetKitchenRowBackColor(ol);
            row.DefaultCellStyle.BackColor = backColor;
            row.DefaultCellStyle.SelectionBackColor = backColor;
        }

        private Color GetKitchenRowBackColor(OrderlineModel ol)
        {
            if (ol is OrderlineHeader oh)
            {
                return GetOrderlineHeaderColor(oh);
            }

            // Headers get their own colour and InMaking lines depend on whether action is
            // required; a status not listed here, such as Received, falls back to the plain ticket
            // colour.
            return ol.Status switch
            {
                OrderOrderlineStatus.InMaking => (GetActionColorOr(GlobalVariables.Active, ol.ActionRequired)),
                OrderOrderlineStatus.Awaiting => GlobalVariables.WatingStatusColor,
                OrderOrderlineStatus.Completed => GlobalVariables.Inactive,
                OrderOrderlineStatus.Claimed => GlobalVariables.ClaimedForDeliveryStatusColor,
                OrderOrderlineStatus.Canceled => GlobalVariables.ErrorStatusColor,
                _ => GlobalVariables.BongColor,
            };
        }

        /// <summary>
        /// Sets the new status and the time of this action. CountCompleted is 0 for statuses before
        /// Completed and the full Count otherwise, e.g. Count 3 moved to Completed gives 3, and
        /// moved back to InMaking gives 0. The completed timestamp is kept only for Awaiting or
        /// Completed and cleared for any other status.
        /// </summary>
        private void ApplyOrderlineStatusChange(OrderlineModel ol, OrderOrderlineStatus newStatus, OrderOrderlineStatus currentStatus, DataGridViewRow? row = null)
        {
            
            ol.Status = newStatus;
            ol.LastActionPreformedTimeStamp = DateTime.Now;
            ol.CountCompleted = newStatus < OrderOrderlineStatus.Completed ? 0 : ol.Count;
            ol.IsModified = true;
            ol.OrderlineCompletedTimeStamp = newStatus is OrderOrderlineStatus.Awaiting or OrderOrderlineStatus.Completed ? DateTime.Now : null;

            int index = Order.Orderlines.IndexOf(ol);
            // ResetItem signals a change to that one item, so its bound grid row is redrawn with
            // the new status; it runs on the UI thread.
            Handlers.KitchenComHandler.RunOnUIThread(() => Order.Orderlines.ResetItem(index));
            OrderlineStatusChanged?.Invoke(this, EventArgs.Empty);

            // The previous status is passed along with the line, and the recording task is not
            // awaited.
            _ = _orderStatusService.RecordOrderlineStatusAsync(ol, currentStatus);
        }
        #endregion

        /// <summary>
        /// Order reference path: Received goes to InMaking, and InMaking or Awaiting goes to
        /// Completed. Completed stays unless it is a right click with EnableKitchenCompleteOrder
        /// set, which claims the line. Nothing is applied when the status would not change.
        /// </summary>
        private void ChangeOrderlineStatusOrderRef(OrderlineModel ol, bool rightClick, DataGridViewRow row)
        {
            OrderOrderlineStatus current = ol.Status;
            if (current >= OrderOrderlineStatus.Claimed) { return; }
            OrderOrderlineStatus newStatus = rightClick && Settings.Default.EnableKitchenCompleteOrder && current == OrderOrderlineStatus.Completed ? OrderOrderlineStatus.Claimed
                : current switch
                {
                    OrderOrderlineStatus.Received => OrderOrderlineStatus.InMaking,
                    OrderOrderlineStatus.InMaking or OrderOrderlineStatus.Awaiting  => OrderOrderlineStatus.Completed,
                    _ => current
                };
            if (newStatus != current)
            {
                ApplyOrderlineStatusChange(ol, newStatus, current, row);
            }
        }
        /// <summary>
        /// Single row path: a left click moves Received to InMaking, InMaking to Completed and
        /// Completed back to InMaking. A right click on an InMaking line moves it to Awaiting
        /// instead, and Awaiting goes to Completed.
        /// </summary>
        private void ChangeOrderlineStatusGridRow(OrderlineModel ol, bool rightClick, DataGridViewRow row)
        {
            OrderOrderlineStatus current = ol.Status;
            if (current >= OrderOrderlineStatus.Claimed)
            {
                return;
            }
            OrderOrderlineStatus newStatus = current switch
            {
                OrderOrderlineStatus.Received or OrderOrderlineStatus.Completed => OrderOrderlineStatus.InMaking,
                OrderOrderlineStatus.InMaking => rightClick ? OrderOrderlineStatus.Awaiting : OrderOrderlineStatus.Completed,
                OrderOrderlineStatus.Awaiting => OrderOrderlineStatus.Completed,
                _ => current
            };
            ApplyOrderlineStatusChange(ol, newStatus, current, row);
        }

        private async Task CheckOrderStatusAsync()
        {
            // An order with no lines counts as complete here. The completion time is set only when
            // the order first becomes Completed; an order already Claimed stays Claimed.
            if (Order.Orderlines.All(x => x.Status >= OrderOrderlineStatus.Completed))
            {
                if (Order.Status < OrderOrderlineStatus.Completed)
                {
                    Order.Status = OrderOrderlineStatus.Completed;
                    Order.CompletedTimeStamp = DateTime.Now;
                    await _orderStatusService.RecordOrderStatusAsync(Order);
                }
            }
            else if (Order.Status != OrderOrderlineStatus.InMaking)
            {
                // Any line before Completed puts the order back to InMaking, so reopening one line
                // of a Completed or Claimed order reopens the order.
                Order.Status = OrderOrderlineStatus.InMaking;
                await _orderStatusService.RecordOrderStatusAsync(Order);
            }
            if (Settings.Default.ManualSMSSending && Settings.Default.WithoutWaiterView)
            {
                // With manual SMS sending and no waiter view, the SMS button row is shown only
                // while the order is Completed.
                ToggleSMSBtn(Order.Status == OrderOrderlineStatus.Completed);
            }
        }

        private void ToggleSMSBtn(bool show)
        {
            // The extra 40 px for the button row is added to both the info panel and the ticket,
            // and removed again on hide; a call that leaves the row as it is changes nothing.
            if (OrderInfoTLP.RowStyles[1].Height == (show ? 40 : 0))
            {
                return;
            }
            if (show)
            {
                OrderInfoTLP.RowStyles[1].Height = 40;
                OrderInfoTLP.Height += 40;
                OrderInfoTLP.BorderStyle = BorderStyle.FixedSingle;
                OrderInfoTLP.BackColor = GlobalVariables.OrderInfoColor;
                OrderInfoTLP.Visible = true;
                Height += 40;
            }
            else
            {
                OrderInfoTLP.RowStyles[1].Height = 0;
                OrderInfoTLP.Height -= 40;
                Height -= 40;
                OrderInfoTLP.Visible = false;
            }

            // Absolute sizing makes the 0 or 40 row height a pixel value.
            OrderInfoTLP.RowStyles[1].SizeType = SizeType.Absolute;
            OrderInfoTLP.ResumeLayout();
            OrderInfoTLP.PerformLayout();
            ResumeLayout();
            PerformLayout();
        }

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = "KitchenBong";
            Size = new Size(305, 488);
            ResumeLayout(false);
        }

        #endregion
    }
}
