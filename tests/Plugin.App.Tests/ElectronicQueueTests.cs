/*
 * Drives the plugin end to end on an in-memory till. Each test starts a PluginRun, changes kitchen
 * orders or hands a task, and then reads what was printed as JSON lines. The tests check the
 * electronic queue context sent to the electronic-queue-app component: its content and version,
 * how it is split into in-progress and ready orders, and its targets by terminal group and by
 * restaurant. They also check when publishing is skipped and how the update task completes or
 * fails. TakeLines is called before the action under test so that startup output is not counted.
 */
using Newtonsoft.Json.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Tests;

public class ElectronicQueueTests
{
    /// <summary>
    /// Fixed base time, so every open and completion time below is a whole number of minutes after
    /// it and can be asserted exactly.
    /// </summary>
    private static readonly DateTime Opened = new(2026, 12, 1, 12, 0, 0);

    /// <summary>
    /// The order opens number minutes after Opened, so order 12 opens at 12:12. ChangeKitchenOrder
    /// then raises the host's change notification that the plugin listens to.
    /// </summary>
    private static void Cook(InMemoryHost host, int number, params KitchenOrderItem[] items)
    {
        var order = new Order { Id = Guid.NewGuid(), Number = number, OriginName = "Доставка", GuestName = "Анна", OpenTime = Opened.AddMinutes(number) };
        host.Orders.Add(order);
        host.ChangeKitchenOrder(new KitchenOrder { Id = Guid.NewGuid(), OrderId = order.Id, Items = items.ToList() });
    }

    /// <summary>
    /// A completedAtMinute of 0 leaves ProcessingCompleteTime null.
    /// </summary>
    private static KitchenOrderItem Item(KitchenOrderItemProcessingStatus status, int completedAtMinute = 0, bool deleted = false) => new()
    {
        ProcessingStatus = status,
        Deleted = deleted,
        ProcessingCompleteTime = completedAtMinute > 0 ? Opened.AddMinutes(completedAtMinute) : null
    };

    /// <summary>
    /// Filter attributes that select queue devices by terminal group id or by restaurant id.
    /// </summary>
    private const string ByGroup = "Subscription.ElectronicQueue.TerminalGroup.Id";
    private const string ByRestaurant = "Subscription.ElectronicQueue.Restaurant.Id";

    /// <summary>
    /// Keeps only eq_update_context bulk tasks for electronic-queue-app whose filter carries the
    /// given attribute, so group and restaurant publications are counted apart.
    /// </summary>
    private static List<JObject> Published(List<JObject> lines, string attribute) => lines
        .Where(x => (string)x["what"] == "bulk_create_task" && (string)x["to"]["component"] == "electronic-queue-app")
        .Where(x => (string)x["body"][0]["Method"] == "eq_update_context" && x["to"]["Attributes"][attribute] != null)
        .ToList();

    [Fact]
    public void KitchenOrdersMakeTheQueueThatIsPublishedByGroupAndByRestaurant()
    {
        using var run = new PluginRun(PluginRun.FullOrgStructure).Start();
        run.TakeLines();

        Cook(run.Host, 12, Item(KitchenOrderItemProcessingStatus.Processing1), Item(KitchenOrderItemProcessingStatus.Processed, 20));
        Cook(run.Host, 15, Item(KitchenOrderItemProcessingStatus.Processed, 40), Item(KitchenOrderItemProcessingStatus.Served, 45),
            Item(KitchenOrderItemProcessingStatus.Processing2, deleted: true));
        Cook(run.Host, 16, Item(KitchenOrderItemProcessingStatus.Processed, 30));
        Cook(run.Host, 17, Item(KitchenOrderItemProcessingStatus.Served, 10));
        Cook(run.Host, 5, Item(KitchenOrderItemProcessingStatus.Idle));

        var lines = run.TakeLines();
        var byGroup = Published(lines, ByGroup);
        Assert.Equal(PluginRun.TerminalGroupId.ToString(), (string)byGroup.Last()["to"]["Attributes"][ByGroup]);
        // The test expects five kitchen order changes to give four publications, numbered 1 to 4.
        Assert.Equal([1, 2, 3, 4], byGroup.Select(x => (int)x["body"][0]["Payload"]["version"]));
        var queue = byGroup.Last()["body"][0]["Payload"]["queue"];
        // Order 5 (Idle) and order 12 (one item still in Processing1) are in progress, listed by
        // open time. Order 15 is ready because its deleted Processing2 item does not count. Order
        // 17, whose only item is Served, is in neither list.
        Assert.Equal(["5", "12"], queue["inProgress"].Select(x => (string)x["number"]));
        Assert.Equal(["16", "15"], queue["ready"].Select(x => (string)x["number"]));
        // For an in-progress order, the expected time is its open time: order 12 opened at minute
        // 12.
        Assert.Equal(Opened.AddMinutes(12), (DateTime)queue["inProgress"][1]["statusChangedAt"]);
        // For a ready order, it is the latest completion time: order 15 has items at 40 and 45, so
        // 45. That also puts order 16 (30) ahead of it.
        Assert.Equal(Opened.AddMinutes(45), (DateTime)queue["ready"][1]["statusChangedAt"]);
        Assert.Equal("Доставка", (string)queue["ready"][1]["orderSource"]);
        Assert.Equal("Анна", (string)queue["ready"][1]["guestName"]);
        var byRestaurant = Published(lines, ByRestaurant);
        Assert.Equal(PluginRun.UnitId.ToString(), (string)byRestaurant.Last()["to"]["Attributes"][ByRestaurant]);
        // Both targets get the same bodies, in the same order.
        Assert.Equal(byGroup.Select(x => x["body"]), byRestaurant.Select(x => x["body"]), JToken.EqualityComparer);
    }

    [Fact]
    public void UpdateTaskCompletesWithTheCurrentContextAndPublishesItAgain()
    {
        using var run = new PluginRun(PluginRun.FullOrgStructure).Start();
        Cook(run.Host, 12, Item(KitchenOrderItemProcessingStatus.Processing1));
        run.TakeLines();

        run.HandTask("update_eq_context", "{}");

        var lines = run.TakeLines();
        var completed = lines.Single(x => (string)x["what"] == "task_complete");
        Assert.Equal("Completed", (string)completed["status"]);
        // The context is still version 1 after the task, because only one kitchen order changed.
        Assert.Equal(1, (int)completed["body"]["version"]);
        Assert.Equal("12", (string)completed["body"]["queue"]["inProgress"][0]["number"]);
        Assert.Single(Published(lines, ByGroup), x => JToken.DeepEquals(x["body"][0]["Payload"], completed["body"]));
        Assert.Single(Published(lines, ByRestaurant), x => JToken.DeepEquals(x["body"][0]["Payload"], completed["body"]));
    }

    [Fact]
    public void UpdateTaskFailsWhenTheContextCannotBeSent()
    {
        using var run = new PluginRun(PluginRun.FullOrgStructure).Start();
        // Corrupts the org structure after start. The stub context reads this file on every
        // access, so the next read throws while deserializing.
        File.WriteAllText(Path.Combine(run.DataFolder, "orgstructure.json"), "{ broken");
        run.TakeLines();

        run.HandTask("update_eq_context", "{}");

        Assert.Equal("Failed", (string)run.TakeLines().Single(x => (string)x["what"] == "task_complete")["status"]);
    }

    /// <summary>
    /// Rows: a non-main till publishes nothing; a main till without any org structure publishes
    /// nothing and logs both skips; a main till with a group but no unit publishes by group only.
    /// </summary>
    [Theory]
    [InlineData(false, true, true, 0, 0)]
    [InlineData(true, false, false, 0, 0)]
    [InlineData(true, true, false, 1, 0)]
    public void PublisherSendsFromTheMainTerminalByTheIdsItKnows(bool main, bool group, bool unit, int byGroup, int byRestaurant)
    {
        // Builds {"terminalGroup":{"id":...},"unit":{"id":...}}, leaving out unit when it is
        // false. Json.NET matches these camelCase names to the snapshot properties without regard
        // to case. With group false, the unit flag has no effect.
        var orgStructure = group
            ? $"{{\"terminalGroup\":{{\"id\":\"{PluginRun.TerminalGroupId}\"}}{(unit ? $",\"unit\":{{\"id\":\"{PluginRun.UnitId}\"}}" : "")}}}"
            : null;
        using var run = new PluginRun(orgStructure);
        // Set before Start, so the publication made at startup already sees it.
        run.Host.IsMainTerminal = main;
        run.Start();

        var lines = run.TakeLines();
        Assert.Equal(byGroup, Published(lines, ByGroup).Count);
        Assert.Equal(byRestaurant, Published(lines, ByRestaurant).Count);
        Assert.Equal(main && !group, run.Log().Contains("Публикация по группе пропущена"));
        Assert.Equal(main && !unit, run.Log().Contains("Публикация по ресторану пропущена"));
    }
}
