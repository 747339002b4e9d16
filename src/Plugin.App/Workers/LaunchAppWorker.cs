/*
 * Periodic worker that keeps the installed app matched to the latest version and the configured
 * build name, then launches it, but only while the remote config enables both the plugin and the
 * app. Each run asks the application service for the available and installed versions. It
 * downloads and installs only on a mismatch. Failures are logged and never thrown out of the run.
 */
using System;
using Awesome.Worker.Base;
using Plugin.App.Interfaces;
using Plugin.App.Models.Config;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Services;
using Serilog;

namespace Plugin.App.Workers;

/// <summary>
/// Начинает работу плагина, а также запускает апку
/// </summary>
[Precreation]
public class LaunchAppWorker : BaseWorker
{
    private readonly RemoteConfigurationService<GuestScreenConfig> _configurationService;
    private readonly IFlatterApplicationService _flatterApplicationService;

    /// <summary>
    /// Passes a 10-second interval to the base worker, and calls Start() at the end, so callers
    /// receive an already started worker.
    /// </summary>
    public LaunchAppWorker(
        RemoteConfigurationService<GuestScreenConfig> configurationService,
        IFlatterApplicationService flatterApplicationService,
        ILogger logger) 
        : base(nameof(LaunchAppWorker), 10.Seconds(), logger)
    {
        _configurationService = configurationService;
        _flatterApplicationService = flatterApplicationService;

        Start();
    }

    public override void Elapsed()
    {
        var config = _configurationService.Get();
        // Config is read again on every run, so turning either flag off stops installs and
        // launches from the next run onward.
        if (!config.PluginEnabled || !config.AppSettings.Enabled)
        {
            return;
        }

        try
        {
            var appVersion = _flatterApplicationService.GetLatestAppVersion();
            if (string.IsNullOrEmpty(appVersion))
            {
                Logger.Debug("Не удалось получить последнюю версию приложения");
                return;
            }

            var installedAppVersion = _flatterApplicationService.GetInstalledAppVersion();
            var installedAppBuild = _flatterApplicationService.GetInstalledAppBuild();

            // Either difference triggers a reinstall. For example, installed 1.2 with build 'beta'
            // while the config asks for 'release' reinstalls 1.2 as 'release', even though the
            // versions match.
            if (appVersion != installedAppVersion || config.AppSettings.BuildName != installedAppBuild)
            {
                Logger.Information("Обновление приложения");
                Logger.Information($"Установленная версия: {installedAppVersion}, доступна: {appVersion}");
                Logger.Information($"Установленная сборка: {installedAppBuild}, запрошена: {config.AppSettings.BuildName}");

                var appInstaller = _flatterApplicationService.DownloadApp(appVersion);
                // A failed download returns before LaunchApp, so that run neither installs nor
                // launches.
                if (appInstaller == null)
                {
                    Logger.Error("Ошибка скачивания приложения.");
                    return;
                }

                _flatterApplicationService.InstallApp(appInstaller, appVersion, config.AppSettings.BuildName);
            }

            // Reached whether or not an update ran, so every enabled run that gets this far
            // launches the app.
            _flatterApplicationService.LaunchApp();
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Ошибка в воркере установки приожения.");
        }
    }
}
