// Stand-in for the iikoFront host itself: one till in memory, with its menu buttons, PINs, orders and kitchen orders.
// The example and the tests set it up, press its buttons and change its kitchen orders.
using System.Reactive.Subjects;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Resto.Front.Api;

public class InMemoryHost : IOperationService, INotificationService
{
    private readonly List<(string Caption, Action<(IViewManager, IReceiptPrinter)> Callback)> _buttons = new();
    private readonly Subject<KitchenOrder> _kitchenOrderChanged = new();

    public Terminal Terminal { get; set; } = new();
    public TerminalsGroup TerminalsGroup { get; set; } = new();
    public Restaurant Restaurant { get; set; } = new();
    public bool IsMainTerminal { get; set; } = true;
    public HashSet<string> AdministratorPins { get; } = new();
    public List<Order> Orders { get; } = new();
    public List<KitchenOrder> KitchenOrders { get; } = new();

    public IReadOnlyList<string> Buttons => _buttons.Select(x => x.Caption).ToList();

    public IObservable<KitchenOrder> KitchenOrderChanged => _kitchenOrderChanged;

    public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback)
    {
        var button = (caption, callback);
        _buttons.Add(button);
        return System.Reactive.Disposables.Disposable.Create(() => _buttons.Remove(button));
    }

    /// <summary>Presses the plug-in menu button with that index; the host's PIN prompt is answered with <paramref name="pin"/>.</summary>
    public void PressButton(int index, string pin) => _buttons[index].Callback((new PinPrompt(pin), null));

    /// <summary>Adds or replaces the kitchen order and tells the plug-ins that it changed.</summary>
    public void ChangeKitchenOrder(KitchenOrder kitchenOrder)
    {
        KitchenOrders.RemoveAll(x => x.Id == kitchenOrder.Id);
        KitchenOrders.Add(kitchenOrder);
        _kitchenOrderChanged.OnNext(kitchenOrder);
    }

    public void AddNotificationMessage(string message) => Console.WriteLine($"notification: {message}");

    public Terminal GetHostTerminal() => Terminal;

    public TerminalsGroup GetHostTerminalsGroup() => TerminalsGroup;

    public Restaurant GetHostRestaurant() => Restaurant;

    public bool IsHostTerminalMain() => IsMainTerminal;

    public bool IsAdministratorPin(string pin) => AdministratorPins.Contains(pin);

    public IReadOnlyList<KitchenOrder> GetKitchenOrders() => KitchenOrders.ToList();

    public Order GetOrderById(Guid orderId) => Orders.FirstOrDefault(x => x.Id == orderId);

    private sealed class PinPrompt(string pin) : IViewManager
    {
        public string ShowPinDialog(string title) => pin;
    }
}
