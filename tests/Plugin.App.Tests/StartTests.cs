/*
 * Starts the plug-in enabled, with a full org structure, and checks that its parts come up: a
 * button, two queue context tasks, answers to two task methods and a log entry from the launch
 * worker. After Dispose the button is gone and a kitchen order change prints nothing.
 */
using Resto.Front.Api.Data.Kitchen;

namespace Plugin.App.Tests;

public class StartTests
{
    [Fact]
    public void StartCreatesEveryPrecreatedClassAndDisposeEndsThem()
    {
        using var run = new PluginRun(PluginRun.FullOrgStructure);
        File.WriteAllText(run.ConfigPath, "{\"PluginEnabled\":true,\"AppSettings\":{\"Enabled\":true}}");
        run.Start();

        Assert.Single(run.Host.Buttons);
        // Here body is an array, and its first element names the method sent.
        Assert.Equal(2, run.TakeLines().Count(x => (string)x["body"][0]["Method"] == "eq_update_context"));
        run.HandTask("update_eq_context", "{}");
        Assert.Contains(run.TakeLines(), x => (string)x["what"] == "task_complete");
        run.HandTask("get_screens_info", "{}");
        Assert.Contains(run.TakeLines(), x => (string)x["what"] == "task_complete");
        // No update URL is configured, so the worker's failure to read the latest version shows it
        // is running.
        Assert.True(SpinWait.SpinUntil(() => run.Log().Contains("Не удалось получить последнюю версию приложения"), 15000));

        run.Plugin.Dispose();

        Assert.Empty(run.Host.Buttons);
        // Printing nothing after Dispose shows the kitchen order subscription has ended.
        run.Host.ChangeKitchenOrder(new KitchenOrder { OrderId = Guid.NewGuid() });
        Assert.Empty(run.TakeLines());
    }
}
