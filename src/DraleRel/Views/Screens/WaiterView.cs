/*
 * Reuses the kitchen screen's refresh for waiters. It shows their messages and only the orders
 * with at least one Completed line, on plain tickets whose reference button claims the order and
 * whose rows are coloured by status.
 */
using DraleRel.Controls;
using DraleRel.DBUtilities;
using DraleRel.Handlers;
using DraleRel.Loggers;

namespace DraleRel.Views.Screens;

/// <summary>
/// The waiters' screen: the orders with completed lines, claimed (delivered) by a click on their
/// reference, and the messages addressed to the waiters.
/// </summary>
public class WaiterView : KitchenView
{
    public WaiterView()
    {
        Text = "Servering";
    }

    protected override MessageRecipient Recipient => MessageRecipient.Waiter;

    protected override List<OrderModel> ShownOrders() =>
        KitchenComHandler.OrderList.Where(x => x.Orderlines.Any(ol => ol.Status == OrderOrderlineStatus.Completed)).ToList();

    protected override BaseBong CreateBong(OrderModel order)
    {
        var bong = new BaseBong(order, new FileLogger<BaseBong>(), false);
        bong.OrderRefBtn.Click += (_, _) => ClaimOrder(order);
        // Before each row paints, header rows take the header colour, Completed lines take the
        // action colour or Inactive, and other lines take the ticket colour. The selection colour
        // is set to match, so a selected row looks unchanged.
        bong.OrderlinesDGV.RowPrePaint += (_, e) =>
        {
            var row = bong.OrderlinesDGV.Rows[e.RowIndex];
            if (row.DataBoundItem is not OrderlineModel ol) return;
            var color = ol is OrderlineHeader header ? bong.GetOrderlineHeaderColor(header)
                : ol.Status == OrderOrderlineStatus.Completed ? bong.GetActionColorOr(GlobalVariables.Inactive, ol.ActionRequired)
                : GlobalVariables.BongColor;
            row.DefaultCellStyle.BackColor = color;
            row.DefaultCellStyle.SelectionBackColor = color;
        };
        return bong;
    }

    /// <summary>
    /// Completed lines become Claimed, and the order too once all its lines are.
    /// </summary>
    internal static void ClaimOrder(OrderModel order)
    {
        // Each Completed line turns Claimed and is recorded with Completed as the stage it left.
        foreach (var ol in order.Orderlines.Where(x => x.Status == OrderOrderlineStatus.Completed).ToList())
        {
            ol.Status = OrderOrderlineStatus.Claimed;
            ol.LastActionPreformedTimeStamp = DateTime.Now;
            ol.IsModified = true;
            DBQueries.OrderlinesStatusUpdate(ol, OrderOrderlineStatus.Completed);
        }
        // With one line Completed and one InMaking, only the first is claimed, so the order stays
        // unclaimed and drops off this screen until its other line is completed. Once all lines
        // are Claimed or beyond, the order is claimed and recorded once.
        if (order.Status != OrderOrderlineStatus.Claimed && order.Orderlines.All(x => x.Status >= OrderOrderlineStatus.Claimed))
        {
            order.Status = OrderOrderlineStatus.Claimed;
            DBQueries.OrderStatusRecord(order);
        }
    }
}
