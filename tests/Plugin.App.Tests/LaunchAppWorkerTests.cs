/*
 * Builds an update source on disk and calls LaunchAppWorker.Elapsed by hand, one tick per step,
 * checking installed-app.txt, a launch counter and the log. Each release is a folder per build
 * holding a versioned zip and a latest file that names the newest version. Between ticks the test
 * changes the config or the source. It moves through: plug-in disabled, enabled, zip removed after
 * install, a newer version with no zip, a switch to another build, and an empty update URL.
 */
using System.CodeDom.Compiler;
using System.IO.Compression;
using Microsoft.CSharp;
using Plugin.App.Models.Config;
using Plugin.App.Services;
using Plugin.App.Workers;
using Plugin.Sdk.Services;
using Serilog;

namespace Plugin.App.Tests;

public class LaunchAppWorkerTests
{
    [Fact]
    public void WorkerInstallsTheLatestVersionOfTheBuildAndLaunchesTheApp()
    {
        using var run = new PluginRun();
        var releases = Path.Combine(run.DataFolder, "releases");
        Release(releases, "stable", "1.0.0");
        Release(releases, "beta", "1.0.0");
        var launches = Path.Combine(run.DataFolder, "launches.txt");
        // Each launch of the compiled app appends one character, so the file length is the launch
        // count.
        int Launches() => File.Exists(launches) ? File.ReadAllText(launches).Length : 0;
        // Null until something is installed; otherwise the file holds the version, then the build
        // name on the next line.
        string Installed() => File.Exists(Path.Combine(run.DataFolder, "installed-app.txt")) ? File.ReadAllText(Path.Combine(run.DataFolder, "installed-app.txt")).Trim() : null;

        var configuration = new RemoteConfigurationService<GuestScreenConfig>(run.DataFolder);
        var config = configuration.Get();
        // AbsoluteUri turns the local releases folder into a file URI, so downloads come straight
        // from disk.
        config.AppSettings = new AppSettings { Enabled = true, BuildName = "stable", UpdateSourceUrl = new Uri(releases).AbsoluteUri };
        using var logger = new LoggerConfiguration().MinimumLevel.Debug().WriteTo.File(Path.Combine(run.DataFolder, "logs", "plugin.log")).CreateLogger();
        using var worker = new LaunchAppWorker(configuration, new FlatterApplicationService(configuration, logger, run.DataFolder), logger);

        // AppSettings.Enabled is true but PluginEnabled is still false, so this tick installs
        // nothing.
        worker.Elapsed();
        Assert.Null(Installed());

        config.PluginEnabled = true;
        worker.Elapsed();
        // Replace drops carriage returns so the check holds whatever line endings the service
        // writes.
        Assert.Equal("1.0.0\nstable", Installed().Replace("\r", ""));
        // The app is started without waiting, so the count is polled for up to 20 seconds.
        Assert.True(SpinWait.SpinUntil(() => Launches() == 1, 20000));

        Thread.Sleep(1000);
        // With the zip gone, a second launch with no download error shows that an installed
        // version that is still latest is reused rather than fetched again.
        File.Delete(Path.Combine(releases, "stable", "1.0.0.zip"));
        worker.Elapsed();
        Assert.True(SpinWait.SpinUntil(() => Launches() == 2, 20000));
        Assert.DoesNotContain("Не удалось скачать", run.Log());

        // latest now names 1.0.1, which has no zip, so the download fails, is logged, and 1.0.0
        // stays installed.
        File.WriteAllText(Path.Combine(releases, "stable", "latest"), "1.0.1");
        worker.Elapsed();
        Assert.Contains("Не удалось скачать версию 1.0.1", run.Log());
        Assert.StartsWith("1.0.0", Installed());

        config.AppSettings.BuildName = "beta";
        worker.Elapsed();
        // The same version number under another build still triggers an install, because the build
        // name is part of what is stored.
        Assert.Equal("1.0.0\nbeta", Installed().Replace("\r", ""));

        config.AppSettings.UpdateSourceUrl = "";
        // With no update URL the latest version cannot be read, and the worker logs that rather
        // than throwing.
        worker.Elapsed();
        Assert.Contains("Не удалось получить последнюю версию приложения", run.Log());
    }

    /// <summary>Puts a version of a build into the update source: a console app that counts its launches.</summary>
    private static void Release(string releases, string build, string version)
    {
        var folder = Directory.CreateDirectory(Path.Combine(releases, build, version)).FullName;
        // The executable takes the name FlatterApplicationService expects to start. Its relative
        // path to launches.txt resolves against the app's working directory.
        var result = new CSharpCodeProvider().CompileAssemblyFromSource(
            new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(folder, FlatterApplicationService.AppExecutable) },
            "class App { static void Main() { System.IO.File.AppendAllText(\"../launches.txt\", \"x\"); } }");
        Assert.Empty(result.Errors);
        // The zip is placed beside the version folder as <version>.zip, the file the test later
        // deletes.
        ZipFile.CreateFromDirectory(folder, folder + ".zip");
        File.WriteAllText(Path.Combine(releases, build, "latest"), version);
    }
}
