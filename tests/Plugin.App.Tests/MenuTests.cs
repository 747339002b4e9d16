namespace Plugin.App.Tests;

public class MenuTests
{
    [Theory]
    [InlineData(null, new[] { "Гостевой экран. Подключение приложения" })]
    [InlineData("dev", new[] { "DEV | Конфигурация GuestScreen", "Гостевой экран. Подключение приложения" })]
    [InlineData("test", new[] { "DEV | Конфигурация GuestScreen", "Гостевой экран. Подключение приложения" })]
    public void ConfiguratorButtonOnlyForDevAndTestReleases(string releaseType, string[] buttons)
    {
        Environment.SetEnvironmentVariable("PLUGIN_RELEASE_TYPE", releaseType);
        try
        {
            using var run = new PluginRun().Start();
            Assert.Equal(buttons, run.Host.Buttons);
        }
        finally
        {
            Environment.SetEnvironmentVariable("PLUGIN_RELEASE_TYPE", null);
        }
    }

    [Fact]
    public void ConnectionWindowOpensOnlyForAnAdministratorPin()
    {
        using var run = new PluginRun().Start();

        run.Host.PressButton(0, "2222");

        Assert.Equal("Ошибка", (string)Assert.Single(run.TakeLines())["dialog"]);
        Assert.DoesNotContain("ShowGuestScreenConnection", run.Log());

        run.Host.PressButton(0, "1111");

        Assert.Empty(run.TakeLines());
        Assert.Contains("ShowGuestScreenConnection", run.Log());
    }
}
