// The host's part of a try: an in-memory iikoFront till (this till the main terminal of its group) creates the
// plug-in with the data folder given as the argument, then takes typed commands until "quit" or end of input.
using Plugin.App;
using Resto.Front.Api;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using TerminalService.Sdk;

var host = new InMemoryHost
{
    Terminal = new Terminal { Id = new Guid("6f1b3c52-0000-4000-8000-000000000001"), Name = "Касса 1" },
    TerminalsGroup = new TerminalsGroup { Id = new Guid("6f1b3c52-0000-4000-8000-000000000002"), Name = "Зал" },
    Restaurant = new Restaurant
    {
        DepartmentId = new Guid("6f1b3c52-0000-4000-8000-000000000003"),
        Name = "Ресторан у дома",
        CompanyName = "ООО Ресторан",
        Address = "ул. Примерная, 1"
    },
    AdministratorPins = { "1111" }
};
PluginContext.Operations = host;
PluginContext.Notifications = host;
// With no argument the folder is "data" under the current directory, made absolute by GetFullPath.
PluginContext.DataStoragePath = Path.GetFullPath(args.Length > 0 ? args[0] : "data");

var plugin = new GuestScreenPlugin();
string line;
// ReadLine returns null at end of input, which ends the loop just as "quit" does.
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    // A count of 3 keeps everything after the second word in one piece, so "task m {\"a\": 1}"
    // gives "task", "m" and "{\"a\": 1}".
    var words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
    try
    {
        // A blank line has no words, so FirstOrDefault gives null and the null case skips it.
        switch (words.FirstOrDefault())
        {
            case "buttons":
                for (var i = 0; i < host.Buttons.Count; i++)
                {
                    // Buttons are numbered from 1, so "press" subtracts 1 to get the list index.
                    Console.WriteLine($"{i + 1}. {host.Buttons[i]}");
                }
                break;
            case "press":
                // The optional third word is what the host's PIN prompt returns; without it the
                // prompt returns null.
                host.PressButton(int.Parse(words[1]) - 1, words.Length > 2 ? words[2] : null);
                break;
            case "task":
                // With no third word the payload is an empty JSON object.
                InProcessTerminalService.Current.HandTask(words[1], words.Length > 2 ? words[2] : "{}");
                break;
            case "kitchen":
                // The status is given by its enum name, for example "kitchen 5 Processed".
                Cook(int.Parse(words[1]), (KitchenOrderItemProcessingStatus)Enum.Parse(typeof(KitchenOrderItemProcessingStatus), words[2]));
                break;
            case null:
                break;
            default:
                Console.WriteLine("commands: buttons | press N PIN | task METHOD JSON | kitchen NUMBER STATUS | quit");
                break;
        }
    }
    catch (Exception ex)
    {
        // A missing word, a bad number or status, or an unknown task method is printed here, and
        // the loop goes on.
        Console.WriteLine($"error: {ex.Message}");
    }
}

plugin.Dispose();

// The order of that number (opened when new) gets one dish in the kitchen at that status.
void Cook(int number, KitchenOrderItemProcessingStatus status)
{
    // Reuses the order with that number, or opens a new one now.
    var order = host.Orders.FirstOrDefault(x => x.Number == number);
    if (order == null)
    {
        order = new Order { Id = Guid.NewGuid(), Number = number, OriginName = "Касса", OpenTime = DateTime.Now };
        host.Orders.Add(order);
    }

    // A new kitchen order has one dish; an existing one keeps its items, and only the first one
    // changes.
    var kitchenOrder = host.KitchenOrders.FirstOrDefault(x => x.OrderId == order.Id)
        ?? new KitchenOrder { Id = Guid.NewGuid(), OrderId = order.Id, Items = { new KitchenOrderItem { Name = "Блюдо" } } };
    var item = kitchenOrder.Items[0];
    item.ProcessingStatus = status;
    // Processed and later statuses keep an earlier completion time or stamp now, so Processed then
    // Served keeps the first time; lower statuses clear it.
    item.ProcessingCompleteTime = status >= KitchenOrderItemProcessingStatus.Processed ? item.ProcessingCompleteTime ?? DateTime.Now : null;
    // This replaces the kitchen order by Id and raises KitchenOrderChanged, which makes
    // EqContextService rebuild its queue.
    host.ChangeKitchenOrder(kitchenOrder);
}
