/*
 * Keeps the electronic queue for this till. The constructor builds the queue from the host's
 * kitchen orders and their base orders, and every KitchenOrderChanged notification rebuilds it. A
 * rebuilt queue that serializes to the same JSON as the current one is dropped. A different one
 * replaces DynamicContext with a copy whose Version is one higher and is pushed through
 * DynamicContextChanged. Generation is set once per instance and is carried into every later
 * context.
 */
using System.Reactive.Subjects;
using Newtonsoft.Json;
using Plugin.App.Models.ElectronicQueue;
using Resto.Front.Api;
using Resto.Front.Api.Data.Kitchen;
using TerminalService.Sdk.Interfaces;

namespace Plugin.App.Services;

/// <summary>
/// Строит очередь из кухонных заказов кассы при старте и при каждом их изменении
/// </summary>
public sealed class EqContextService : IEqContextService, IDisposable
{
    private readonly IOperationService _operationService;
    private readonly Subject<ElectronicQueueDynamicContext> _changed = new();
    private readonly IDisposable _subscription;
    /// <summary>
    /// Serializes Refresh so two notifications can't both compare against the same DynamicContext
    /// and publish the same Version.
    /// </summary>
    private readonly object _lock = new();

    public EqContextService(
        IOperationService operationService,
        INotificationService notificationService,
        ITerminalServiceConfiguration terminalServiceConfiguration)
    {
        _operationService = operationService;
        DynamicContext = new ElectronicQueueDynamicContext
        {
            TerminalId = terminalServiceConfiguration.DeviceGuid,
            ComponentKey = terminalServiceConfiguration.ComponentKey,
            Generation = Guid.NewGuid().ToString("N"),
            Queue = BuildQueue()
        };
        // The subscription is made only after DynamicContext is set, so Refresh always has a
        // context to compare against.
        _subscription = notificationService.KitchenOrderChanged.Subscribe(_ => Refresh());
    }

    public ElectronicQueueDynamicContext DynamicContext { get; private set; }

    public IObservable<ElectronicQueueDynamicContext> DynamicContextChanged => _changed;

    /// <summary>
    /// Republishes the current context unchanged, without rebuilding the queue or raising Version.
    /// </summary>
    public void ForceNotify() => _changed.OnNext(DynamicContext);

    private void Refresh()
    {
        lock (_lock)
        {
            var queue = BuildQueue();
            // This compares the whole queue by value: a notification that changes nothing the
            // queue holds publishes nothing.
            if (JsonConvert.SerializeObject(queue) == JsonConvert.SerializeObject(DynamicContext.Queue))
            {
                return;
            }

            DynamicContext = new ElectronicQueueDynamicContext
            {
                TerminalId = DynamicContext.TerminalId,
                ComponentKey = DynamicContext.ComponentKey,
                Generation = DynamicContext.Generation,
                Version = DynamicContext.Version + 1,
                Queue = queue
            };
            _changed.OnNext(DynamicContext);
        }
    }

    private ElectronicQueueState BuildQueue()
    {
        var queue = new ElectronicQueueState();
        foreach (var kitchenOrder in _operationService.GetKitchenOrders())
        {
            var summary = new QueueOrderSummary
            {
                KitchenOrder = Simplify(kitchenOrder),
                BaseOrder = Simplify(_operationService.GetOrderById(kitchenOrder.OrderId))
            };
            // Deleted dishes are ignored from here on.
            var items = summary.KitchenOrder.Items.Where(x => !x.Deleted).ToList();
            // All is true on an empty list, so a kitchen order whose dishes are all Served, or all
            // deleted, leaves the queue.
            if (items.All(x => x.ProcessingStatus == KitchenOrderItemProcessingStatus.Served))
            {
                continue;
            }

            // For example, one Processed dish and one Served dish make the order Ready, while one
            // dish still cooking keeps it InProgress. Ready orders are dated by the latest
            // completion time of their dishes, with nulls ignored by Max, or by OpenTime when none
            // has one.
            var ready = items.All(x => x.ProcessingStatus is KitchenOrderItemProcessingStatus.Processed or KitchenOrderItemProcessingStatus.Served);
            (ready ? queue.Ready : queue.InProgress).Add(new QueueOrderItem
            {
                Id = summary.BaseOrder.Id,
                Number = summary.BaseOrder.Number,
                OrderSource = summary.BaseOrder.OriginName,
                GuestName = summary.BaseOrder.GuestName,
                LoyaltyTag = summary.BaseOrder.LoyaltyTag,
                ClientId = summary.BaseOrder.ClientId,
                KitchenOrderId = summary.KitchenOrder.Id,
                StatusChangedAt = ready
                    ? items.Max(x => x.ProcessingCompleteTime) ?? summary.BaseOrder.OpenTime
                    : summary.BaseOrder.OpenTime
            });
        }

        // Both lists are ordered oldest first; OrderBy is stable, so ties keep the host's order.
        queue.InProgress = queue.InProgress.OrderBy(x => x.StatusChangedAt).ToList();
        queue.Ready = queue.Ready.OrderBy(x => x.StatusChangedAt).ToList();
        return queue;
    }

    private static SimplifiedKitchenOrder Simplify(KitchenOrder kitchenOrder) => new()
    {
        Id = kitchenOrder.Id,
        Items = kitchenOrder.Items.Select(x => new SimplifiedKitchenOrderItem
        {
            Deleted = x.Deleted,
            ProcessingStatus = x.ProcessingStatus,
            Processing1BeginTime = x.Processing1BeginTime,
            Processing2BeginTime = x.Processing2BeginTime,
            Processing3BeginTime = x.Processing3BeginTime,
            Processing4BeginTime = x.Processing4BeginTime,
            EstimatedCookingBeginTime = x.EstimatedCookingBeginTime,
            ProcessingCompleteTime = x.ProcessingCompleteTime
        }).ToList()
    };

    /// <summary>
    /// Number is turned into a string here.
    /// </summary>
    private static SimplifiedBaseOrder Simplify(Resto.Front.Api.Data.Orders.Order order) => new()
    {
        Id = order.Id,
        Number = order.Number.ToString(),
        OriginName = order.OriginName,
        OpenTime = order.OpenTime,
        BillTime = order.BillTime,
        ClientId = order.ClientId,
        GuestName = order.GuestName,
        LoyaltyTag = order.LoyaltyTag
    };

    public void Dispose()
    {
        _subscription.Dispose();
        // The subscription is disposed before the subject, so no refresh publishes into a disposed
        // subject.
        _changed.Dispose();
    }
}
