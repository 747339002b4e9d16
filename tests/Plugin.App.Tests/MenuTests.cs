/*
 * Covers the menu: which buttons the plug-in registers for each release type, how a PIN gates the
 * connection window, and that the configurator view model logs a config it cannot parse instead of
 * letting the exception escape.
 */
using System.Reactive;
using Plugin.App.Models.Config;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Services;
using ReactiveUI;
using Serilog;

namespace Plugin.App.Tests;

public class MenuTests
{
    [Theory]
    [InlineData(null, new[] { "Гостевой экран. Подключение приложения" })]
    [InlineData("dev", new[] { "DEV | Конфигурация GuestScreen", "Гостевой экран. Подключение приложения" })]
    [InlineData("test", new[] { "DEV | Конфигурация GuestScreen", "Гостевой экран. Подключение приложения" })]
    public void ConfiguratorButtonOnlyForDevAndTestReleases(string releaseType, string[] buttons)
    {
        // Set before Start because the button list is built then, and cleared in finally so later
        // tests, which never run in parallel, see no release type.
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

        // 2222 is not among the host's administrator PINs, so the only output is an error dialog
        // line and the window never opens.
        run.Host.PressButton(0, "2222");

        Assert.Equal("Ошибка", (string)Assert.Single(run.TakeLines())["dialog"]);
        Assert.DoesNotContain("ShowGuestScreenConnection", run.Log());

        run.Host.PressButton(0, "1111");

        // With the right PIN no dialog line is printed; the log records the window being shown.
        Assert.Empty(run.TakeLines());
        Assert.Contains("ShowGuestScreenConnection", run.Log());
    }

    [Fact]
    public void ConfiguratorLogsAConfigThatFailsToLoad()
    {
        using var run = new PluginRun();
        File.WriteAllText(run.ConfigPath, "{ broken");
        using var logger = new LoggerConfiguration().WriteTo.File(Path.Combine(run.DataFolder, "logs", "plugin.log")).CreateLogger();
        var unhandled = new List<Exception>();
        var handler = RxApp.DefaultExceptionHandler;
        // Exceptions escaping reactive pipelines are collected here instead of thrown; the
        // previous handler is restored in finally.
        RxApp.DefaultExceptionHandler = Observer.Create<Exception>(unhandled.Add);
        try
        {
            _ = new GuestScreenConfiguratorViewModel(logger, new RemoteConfigurationService<GuestScreenConfig>(run.DataFolder), new RoutingScreen());
            // Loading runs asynchronously, so the test waits up to 5 seconds for the log to show
            // the parse exception.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(Path.Combine(run.DataFolder, "logs", "plugin.log")) && run.Log().Contains("JsonReaderException"), 5000));
            Assert.Empty(unhandled);
        }
        finally
        {
            RxApp.DefaultExceptionHandler = handler;
        }
    }

    /// <summary>
    /// Bare IScreen with its own router, enough for the view model to be constructed.
    /// </summary>
    private sealed class RoutingScreen : IScreen
    {
        public RoutingState Router { get; } = new();
    }
}
