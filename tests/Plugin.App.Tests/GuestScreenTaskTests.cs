/*
 * Drives the plug-in through its task entry point as the terminal service would, then checks what
 * it prints, the notification text, the saved config and the log. The subscribe test runs three
 * subscriptions in order on one run. The first adds a connection and replies with the till's own
 * guid and the configured session length. The second, from the same device, renames that
 * connection instead of adding a new one. The third, with an empty device guid, must change
 * nothing. TakeLines clears the captured output between steps, so each check sees only the latest
 * task's lines.
 */
using Newtonsoft.Json.Linq;

namespace Plugin.App.Tests;

public class GuestScreenTaskTests
{
    private static readonly Guid Device = Guid.NewGuid();

    /// <summary>
    /// The component key here is the one the context task must be addressed to, which is checked
    /// below.
    /// </summary>
    private static string Subscription(Guid device, string name) =>
        $"{{\"terminal_id\":\"{device}\",\"component_key\":\"guest-screen-app\",\"device_name\":\"{name}\"}}";

    [Fact]
    public void SubscribeSavesTheConnectionCompletesTheTaskAndSendsTheContext()
    {
        using var run = new PluginRun();
        // Written before Start so the plug-in loads a session length of 15, which comes back as
        // session_expiration_time_minutes in the completion body.
        File.WriteAllText(run.ConfigPath, "{\"AppSettings\":{\"SessionExpirationTimeMinutes\":15}}");
        run.Start();
        // The till's device guid is read after Start from terminal-service.json in the data
        // folder; both replies must carry it as terminalId.
        var till = (Guid)JObject.Parse(File.ReadAllText(Path.Combine(run.DataFolder, "terminal-service.json")))["DeviceGuid"];

        run.HandTask("guest_screen_subscribe", Subscription(Device, "Tablet 1"));

        Assert.Contains("notification: Устройство Tablet 1 успешно подключено", run.Output);
        var lines = run.TakeLines();
        var completed = lines.Single(x => (string)x["what"] == "task_complete");
        Assert.Equal("Completed", (string)completed["status"]);
        Assert.Equal(till, (Guid)completed["body"]["terminalId"]);
        Assert.Equal(15, (int)completed["body"]["settings"]["session_expiration_time_minutes"]);
        // Besides completing the task, the plug-in sends a guest_screen_update_context task to the
        // device that subscribed.
        var sent = lines.Single(x => (string)x["what"] == "create_task");
        Assert.Equal(Device, (Guid)sent["to"]["terminal"]);
        Assert.Equal("guest-screen-app", (string)sent["to"]["component"]);
        Assert.Equal("guest_screen_update_context", (string)sent["body"]["Method"]);
        Assert.Equal(till, (Guid)sent["body"]["Payload"]["terminalId"]);
        var connection = Assert.Single(JObject.Parse(File.ReadAllText(run.ConfigPath))["AppSettings"]["Connections"]);
        Assert.Equal(Device, (Guid)connection["TerminalId"]);

        run.HandTask("guest_screen_subscribe", Subscription(Device, "Tablet 2"));

        Assert.Contains("notification: Устройство Tablet 2 успешно переподключено", run.Output);
        Assert.Contains(run.TakeLines(), x => (string)x["what"] == "task_complete");
        // Assert.Single again: the same TerminalId updates the existing entry in place, so the
        // list still holds one connection, now named Tablet 2.
        connection = Assert.Single(JObject.Parse(File.ReadAllText(run.ConfigPath))["AppSettings"]["Connections"]);
        Assert.Equal("Tablet 2", (string)connection["DeviceName"]);

        // Snapshot taken so the empty-guid subscription can be shown to leave the file
        // byte-for-byte unchanged.
        var saved = File.ReadAllText(run.ConfigPath);
        run.HandTask("guest_screen_subscribe", Subscription(Guid.Empty, "Tablet 3"));

        // No line at all, neither a completion nor a context task, is printed for the rejected
        // subscription.
        Assert.Empty(run.TakeLines());
        Assert.Equal(saved, File.ReadAllText(run.ConfigPath));
        Assert.Contains("Подписка не была создана", run.Log());
    }

    [Fact]
    public void GetScreensInfoCompletesWithEveryScreen()
    {
        using var run = new PluginRun().Start();

        run.HandTask("get_screens_info", "{}");

        var completed = run.TakeLines().Single(x => (string)x["what"] == "task_complete");
        Assert.Equal("Completed", (string)completed["status"]);
        // Any number of screens may be listed, but exactly one must be primary, with a resolution
        // such as 1920x1080.
        var screen = Assert.Single(completed["body"], x => (bool)x["Primary"]);
        Assert.Equal("Основной экран", (string)screen["Location"]);
        Assert.Matches(@"^\d+x\d+$", (string)screen["Resolution"]);
    }
}
