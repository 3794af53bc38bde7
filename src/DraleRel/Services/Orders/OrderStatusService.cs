/*
 * Passes order and order-line stage changes on to the two status repositories given to the
 * constructor. Each method returns the repository's task as is, without awaiting it, so any
 * failure shows only when the caller awaits.
 */
using DraleRel.Repositories.OrderStatus;

namespace DraleRel.Services.Orders;

/// <summary>
/// Records order and line stages in the zKitchenApp tables.
/// </summary>
public class OrderStatusService
{
    private readonly OrderStatusRepository _orderStatusRepository;
    private readonly OrderlineStatusRepository _orderlineStatusRepository;

    public OrderStatusService(OrderStatusRepository orderStatusRepository, OrderlineStatusRepository orderlineStatusRepository)
    {
        _orderStatusRepository = orderStatusRepository;
        _orderlineStatusRepository = orderlineStatusRepository;
    }

    public Task RecordOrderStatusAsync(OrderModel order) => _orderStatusRepository.UpdateOrderStatusAsync(order);

    public Task RecordOrderlineStatusAsync(OrderlineModel orderline, OrderOrderlineStatus fromStatus) =>
        _orderlineStatusRepository.UpdateOrderlineStatusAsync(orderline, fromStatus);
}
