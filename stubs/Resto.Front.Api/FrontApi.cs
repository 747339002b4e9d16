// Stand-in for Resto.Front.Api, the API of the iikoFront POS host: the plug-in contract, the host's services
// and the data the plug-in reads. InMemoryHost.cs beside it is a plain in-memory host that the example and tests drive.
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>A plug-in class that iikoFront creates with its parameterless constructor and disposes on unload.</summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    /// <summary>What iikoFront hands over to the plug-in it creates.</summary>
    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }

        public static INotificationService Notifications { get; set; }

        public static string DataStoragePath { get; set; }
    }

    public interface IOperationService
    {
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback);

        void AddNotificationMessage(string message);

        Terminal GetHostTerminal();

        TerminalsGroup GetHostTerminalsGroup();

        Restaurant GetHostRestaurant();

        bool IsHostTerminalMain();

        bool IsAdministratorPin(string pin);

        IReadOnlyList<KitchenOrder> GetKitchenOrders();

        Order GetOrderById(Guid orderId);
    }

    public interface INotificationService
    {
        IObservable<KitchenOrder> KitchenOrderChanged { get; }
    }

    public interface IReceiptPrinter
    {
    }

    public class Terminal
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class TerminalsGroup
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class Restaurant
    {
        public Guid DepartmentId { get; set; }
        public string Name { get; set; }
        public string CompanyName { get; set; }
        public string Address { get; set; }
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        /// <summary>Asks the user for a PIN; null when the prompt is cancelled.</summary>
        string ShowPinDialog(string title);
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Bill,
        Closed,
        Deleted
    }

    public class Order
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
        public string OriginName { get; set; }
        public DateTime OpenTime { get; set; }
        public DateTime? BillTime { get; set; }
        public Guid? ClientId { get; set; }
        public string GuestName { get; set; }
        public string LoyaltyTag { get; set; }
    }
}

namespace Resto.Front.Api.Data.Kitchen
{
    public enum KitchenOrderItemProcessingStatus
    {
        Idle,
        Processing1,
        Processing2,
        Processing3,
        Processing4,
        Processed,
        Served
    }

    public class KitchenOrder
    {
        public Guid Id { get; set; }
        public Guid OrderId { get; set; }
        public List<KitchenOrderItem> Items { get; set; } = new();
    }

    public class KitchenOrderItem
    {
        public string Name { get; set; }
        public bool Deleted { get; set; }
        public KitchenOrderItemProcessingStatus ProcessingStatus { get; set; }
        public DateTime? Processing1BeginTime { get; set; }
        public DateTime? Processing2BeginTime { get; set; }
        public DateTime? Processing3BeginTime { get; set; }
        public DateTime? Processing4BeginTime { get; set; }
        public DateTime? EstimatedCookingBeginTime { get; set; }
        public DateTime? ProcessingCompleteTime { get; set; }
    }
}
