/*
 * Updates and runs the guest screen app from a folder under the data folder. GetLatestAppVersion
 * reads the channel's latest file, and DownloadApp saves <source>/<channel>/<version>.zip into the
 * data folder. InstallApp stops the process this instance started, replaces the app folder with
 * the archive's contents and writes installed-app.txt. That file holds the version on its first
 * line and the build on its second, which is how GetInstalledAppVersion and GetInstalledAppBuild
 * read it back. LaunchApp starts the executable once and keeps the Process so that a later install
 * can stop it.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using Plugin.App.Interfaces;
using Plugin.App.Models.Config;
using Plugin.Sdk.Services;
using Serilog;

namespace Plugin.App.Services;

/// <summary>
/// Обновляет и запускает приложение гостевого экрана. Источник обновлений (AppSettings.UpdateSourceUrl) держит по
/// каналу сборок (BuildName) файл latest с последней версией и архивы версий: &lt;источник&gt;/&lt;канал&gt;/&lt;версия&gt;.zip
/// </summary>
public sealed class FlatterApplicationService : IFlatterApplicationService
{
    public const string AppExecutable = "guest_screen.exe";

    private readonly RemoteConfigurationService<GuestScreenConfig> _configurationService;
    private readonly ILogger _logger;
    private readonly string _dataFolder;
    private readonly string _appFolder;
    private readonly string _recordPath;
    private Process _process;

    public FlatterApplicationService(RemoteConfigurationService<GuestScreenConfig> configurationService, ILogger logger, string dataFolder)
    {
        _configurationService = configurationService;
        _logger = logger;
        _dataFolder = dataFolder;
        // All app files live here, and InstallApp deletes and rebuilds the folder as a whole.
        _appFolder = Path.Combine(dataFolder, "app");
        _recordPath = Path.Combine(dataFolder, "installed-app.txt");
    }

    public string GetLatestAppVersion()
    {
        var channel = ChannelUrl();
        if (channel == null)
        {
            return null;
        }

        using var client = new WebClient();
        // No try here: a failed request throws to the caller. Only an empty UpdateSourceUrl gives
        // null. Trim drops surrounding whitespace such as a trailing newline in the latest file.
        return client.DownloadString($"{channel}/latest").Trim();
    }

    public string GetInstalledAppVersion() => ReadRecord(0);

    public string GetInstalledAppBuild() => ReadRecord(1);

    public string DownloadApp(string version)
    {
        // Path.GetFileName keeps only the last path segment of the version, so the archive always
        // lands directly in the data folder; version 1.4.2 gives app-1.4.2.zip.
        var installer = Path.Combine(_dataFolder, $"app-{Path.GetFileName(version)}.zip");
        try
        {
            using var client = new WebClient();
            client.DownloadFile($"{ChannelUrl()}/{version}.zip", installer);
            return installer;
        }
        catch (Exception ex)
        {
            // Any download error is logged and turned into null, which the interface names as the
            // failure result.
            _logger.Error(ex, "Не удалось скачать версию {Version} приложения", version);
            return null;
        }
    }

    public void InstallApp(string installer, string version, string buildName)
    {
        try
        {
            // Stops only the process that LaunchApp started in this instance. WaitForExit waits
            // until it has exited, so its files can be deleted. Kill on an exited process throws
            // InvalidOperationException and is ignored below.
            _process?.Kill();
            _process?.WaitForExit();
        }
        catch (Exception ex) when (ex is InvalidOperationException or System.ComponentModel.Win32Exception)
        {
            // приложение уже завершилось
        }

        if (Directory.Exists(_appFolder))
        {
            // Deleting first means no file of the old version survives. It also lets
            // ExtractToDirectory run, since it throws when a target file already exists.
            Directory.Delete(_appFolder, true);
        }

        ZipFile.ExtractToDirectory(installer, _appFolder);
        File.Delete(installer);
        File.WriteAllLines(_recordPath, [version, buildName]);
        _logger.Information("Установлена версия {Version} сборки {Build}", version, buildName);
    }

    public void LaunchApp()
    {
        // A second call while the app runs does nothing. After the app exits, or before the first
        // start, a new process is started.
        if (_process is { HasExited: false })
        {
            return;
        }

        // The working directory is the app folder, so relative paths inside the app resolve there.
        _process = Process.Start(new ProcessStartInfo(Path.Combine(_appFolder, AppExecutable))
        {
            WorkingDirectory = _appFolder,
            UseShellExecute = false
        });
        _logger.Information("Приложение запущено, процесс {Id}", _process.Id);
    }

    private string ChannelUrl()
    {
        var settings = _configurationService.Get().AppSettings;
        return string.IsNullOrEmpty(settings.UpdateSourceUrl) ? null : $"{settings.UpdateSourceUrl.TrimEnd('/')}/{settings.BuildName}";
    }

    /// <summary>
    /// With no record file, both the version and the build are null.
    /// </summary>
    private string ReadRecord(int line) => File.Exists(_recordPath) ? File.ReadAllLines(_recordPath)[line] : null;
}
