/*
 * Serialises the plug-in's models with JObject.FromObject and checks the JSON names and shapes
 * other apps read. It also checks values derived during serialisation, and which properties are
 * absent. Reading the terminal group id from the org-structure snapshot is covered for three
 * cases: a missing file, an empty id and a full structure.
 */
using Newtonsoft.Json.Linq;
using Plugin.App.Enums;
using Plugin.App.Models.ElectronicQueue;
using Plugin.App.Models.GuestScreen;
using Plugin.App.Models.Payload;
using Plugin.Sdk.Services;
using Resto.Front.Api.Data.Orders;
using TerminalService.Sdk;
using Order = Plugin.App.Models.GuestScreen.Order;

namespace Plugin.App.Tests;

public class ModelsJsonTests
{
    [Fact]
    public void ModelsSerialiseWithTheNamesOfTheirAttributes()
    {
        var context = JObject.FromObject(new GuestScreenContext
        {
            Order = new Order
            {
                Status = OrderStatus.Bill,
                OrderItems = [new OrderItem { ItemType = OrderItemType.Compound, Primary = new ProductItem { Name = "Пицца" } }],
                Loyalty = new LoyaltyData { ExternalLoyaltyBonusSpent = 10, IikoCardBonusPayment = 5 }
            },
            AppSettings = new ContextAppSettings { SessionExpirationTimeMinutes = 3 }
        });
        // The order status is written as its enum name, not a number.
        Assert.Equal("Bill", (string)context["order"]["status"]);
        Assert.Equal("Пицца", (string)context["order"]["orderItems"][0]["primary"]["name"]);
        // orderPointsSpent is derived from both bonus fields: 10 + 5 = 15.
        Assert.Equal(15m, (decimal)context["order"]["loyalty"]["orderPointsSpent"]);
        // Null from the indexer means the property is absent, so the bonus field does not appear
        // under its own name.
        Assert.Null(context["order"]["loyalty"]["IikoCardBonusPayment"]);
        // The C# AppSettings property is written under the name settings.
        Assert.Equal(3, (int)context["settings"]["session_expiration_time_minutes"]);

        using var run = new PluginRun();
        var configuration = new TerminalServiceConfiguration(run.DataFolder);
        var groupId = Guid.NewGuid();
        var payload = JObject.FromObject(new ConnectionPayload(configuration, run.Host, groupId));
        Assert.Equal(configuration.DeviceGuid, (Guid)payload["connection"]["terminal_id"]);
        Assert.Equal(run.Host.Restaurant.DepartmentId, (Guid)payload["terminal_info"]["restaurant"]["id"]);
        Assert.Equal(run.Host.TerminalsGroup.Name, (string)payload["terminal_info"]["terminal_group"]["name"]);
        Assert.Equal(groupId, (Guid)payload["org_structure"]["terminal_group_id"]);
        // Without a group id, org_structure is left out of the JSON altogether rather than written
        // as null.
        Assert.Null(JObject.FromObject(new ConnectionPayload(configuration, run.Host))["org_structure"]);

        var inProgress = new QueueOrderItem { Number = "12", KitchenOrderId = Guid.NewGuid(), ClientId = Guid.NewGuid() };
        var ready = new QueueOrderItem { Number = "15", KitchenOrderId = Guid.NewGuid() };
        // Collection initializers add to lists that Queue already creates.
        var queue = new ElectronicQueueDynamicContext { Queue = { InProgress = { inProgress }, Ready = { ready } } };
        var json = JObject.FromObject(queue);
        Assert.Equal("12", (string)json["queue"]["inProgress"][0]["number"]);
        // The ready item carries exactly these six names in this order, even though most of them
        // were never set; ClientId is not among them.
        Assert.Equal(["id", "number", "orderSource", "guestName", "loyaltyTag", "statusChangedAt"],
            ((JObject)json["queue"]["ready"][0]).Properties().Select(x => x.Name));
        // KitchenOrderIds lists in-progress orders first, then ready ones.
        Assert.Equal([inProgress.KitchenOrderId, ready.KitchenOrderId], queue.Queue.KitchenOrderIds);
    }

    [Fact]
    public void TerminalGroupIdIsReadOnlyFromAnAvailableSnapshot()
    {
        using var run = new PluginRun();
        var orgStructure = new OrgStructureContext(run.DataFolder);
        // No orgstructure.json yet, so there is no id.
        Assert.Null(ConnectionPayload.TryReadTerminalGroupId(orgStructure));

        File.WriteAllText(Path.Combine(run.DataFolder, "orgstructure.json"), "{\"terminalGroup\":{\"id\":\"00000000-0000-0000-0000-000000000000\"}}");
        // An empty guid counts as no terminal group.
        Assert.Null(ConnectionPayload.TryReadTerminalGroupId(orgStructure));

        File.WriteAllText(Path.Combine(run.DataFolder, "orgstructure.json"), PluginRun.FullOrgStructure);
        // The same context instance sees the rewritten file, so the snapshot is read again on each
        // call.
        Assert.Equal(PluginRun.TerminalGroupId, ConnectionPayload.TryReadTerminalGroupId(orgStructure));
    }
}
