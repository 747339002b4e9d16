/*
 * View model for a settings window that edits the remote guest screen config: plugin and app
 * switches, build name, session timeout and loyalty flags, plus a read-only list of connections.
 * The constructor runs LoadCommand at once. That command reads the config on a background task
 * into _config and the bound properties. SaveConfigCommand copies the properties back into that
 * same _config object and saves it. Save, save-default and close all end by disposing
 * _compositeDisposable and closing the host window on its dispatcher thread.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using Plugin.Sdk.Services;
using Plugin.App.Models.Config;
using Plugin.Sdk.Wpf.Interfaces;
using System.Windows;

namespace Plugin.App.Wpf.ViewModels;

public class GuestScreenConfiguratorViewModel : ReactiveObject, IRoutableViewModel
{
    private readonly ILogger _logger;
    private readonly RemoteConfigurationService<GuestScreenConfig> _configurationService;

    /// <summary>
    /// Filled only by Load. SaveConfig writes into it, so saving before a load has finished hits a
    /// null reference, which SaveConfig's catch logs.
    /// </summary>
    private GuestScreenConfig _config;

    [Reactive] public bool PluginEnabled { get; set; }
    [Reactive] public string AppBuildName { get; set; }
    /// <summary>
    /// Kept as text for binding; SaveConfig converts it with int.Parse.
    /// </summary>
    [Reactive] public string AppSessionTimeout { get; set; }
    [Reactive] public bool AppEnabled { get; set; }

    [Reactive] public bool LoyaltyEnabled { get; set; }
    [Reactive] public bool BonusSpendEnabled { get; set; }
    [Reactive] public bool BonusEarnEnabled { get; set; }
    /// <summary>
    /// Connections summary. It is set only when the config has at least one connection; otherwise
    /// it stays null.
    /// </summary>
    [Reactive] public string Subs { get; set; }

    /// <summary>
    /// The window's dispatcher, taken from the router screen's view. It is used to run disposal and
    /// Close on the UI thread from background tasks.
    /// </summary>
    private Dispatcher Dispatcher => (HostScreen as AppRouterScreen)?.View.Dispatcher;
    /// <summary>
    /// Holds the four commands and their exception subscriptions, so disposing it on close tears
    /// all of them down.
    /// </summary>
    private readonly CompositeDisposable _compositeDisposable = new();
    private readonly CancellationTokenSource _tokenSource = new();
    /// <summary>
    /// Команда на сохранение изменения в конфиге.
    /// </summary>
    public ReactiveCommand<Unit, Unit> SaveConfigCommand { get; }


    /// <summary>
    /// Команда на сохранение дефолтных настроек.
    /// </summary>
    public ReactiveCommand<Unit, Unit> SaveDefaultCommand { get; }

    /// <summary>
    /// Команда на загрузку настроек.
    /// </summary>
    public ReactiveCommand<Unit, Unit> LoadCommand { get; }

    /// <summary>
    /// Команда закрытия окна
    /// </summary>
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    private IObservable<Unit> LoadCommandHandle()
    {
        // Load runs on a thread-pool task. The token is passed only to StartNew, not into Load
        // itself.
        return Observable.StartAsync(() => Task.Factory.StartNew(Load, _tokenSource.Token), RxApp.MainThreadScheduler);
    }
    private IObservable<Unit> CloseCommandHandle()
    {
        return Observable.StartAsync(() => Task.Factory.StartNew(() => {
            // Disposal comes before Close, and both run on the UI thread because the window must
            // be closed from its own thread.
            Dispatcher.Invoke(() => {
                _compositeDisposable?.Dispose();
                ((Window)(HostScreen as AppRouterScreen).View).Close();
            });
        }, _tokenSource.Token), RxApp.MainThreadScheduler);
    }

    private void WriteExceptionToLog(Exception ex)
    {
        _logger?.Information(ex, ex.Message);
    }

    public GuestScreenConfiguratorViewModel(
        ILogger logger,
        RemoteConfigurationService<GuestScreenConfig> configurationService,
        IScreen screen)
    {
        _configurationService = configurationService;
        HostScreen = screen;
        _logger = logger;

        LoadCommand = ReactiveCommand.CreateFromObservable(LoadCommandHandle).DisposeWith(_compositeDisposable);
        CloseCommand = ReactiveCommand.CreateFromObservable(CloseCommandHandle).DisposeWith(_compositeDisposable);
        SaveConfigCommand = ReactiveCommand.CreateFromObservable(SaveConfigObservable).DisposeWith(_compositeDisposable);
        SaveDefaultCommand = ReactiveCommand.CreateFromObservable(SaveDefaultConfigObservable).DisposeWith(_compositeDisposable);

        // ReactiveUI rethrows command exceptions through its default handler unless
        // ThrownExceptions is observed, so these subscriptions send them to the log instead.
        SaveConfigCommand.ThrownExceptions.Subscribe(WriteExceptionToLog).DisposeWith(_compositeDisposable);
        SaveDefaultCommand.ThrownExceptions.Subscribe(WriteExceptionToLog).DisposeWith(_compositeDisposable);
        LoadCommand.ThrownExceptions.Subscribe(WriteExceptionToLog).DisposeWith(_compositeDisposable);

        // RunAsync subscribes to the command's execution, which starts the load right away without
        // any action from the view.
        LoadCommand
            .Execute()
            .RunAsync(_tokenSource.Token);
    }

    private void SaveConfig()
    {
        try
        {
            _config.PluginEnabled = PluginEnabled;
            _config.AppSettings.Enabled = AppEnabled;
            // Throws FormatException on non-numeric text such as '10m'. The catch logs it and the
            // window stays open with nothing saved, though the two fields assigned above are
            // already changed in _config.
            _config.AppSettings.SessionExpirationTimeMinutes = int.Parse(AppSessionTimeout);
            _config.AppSettings.BuildName = AppBuildName;
            _config.LoyaltySettings.LoyaltyEnabled = LoyaltyEnabled;
            _config.LoyaltySettings.BonusSpendEnabled = BonusSpendEnabled;
            _config.LoyaltySettings.BonusEarnEnabled = BonusEarnEnabled;
            // Saves the same instance that Load returned, with only these seven fields changed.
            _configurationService.Save(_config);

            // The window closes only after Save returns without throwing.
            Dispatcher.Invoke(() => {
                _compositeDisposable?.Dispose();
                ((Window)(HostScreen as AppRouterScreen).View).Close();
            });
        }
        catch (Exception ex)
        {
            _logger.Error(ex, ex.Message);
        }
    }

    private void SaveDefaultConfig()
    {
        try
        {
            // Passes null rather than a config object. Nothing here reads _config or the bound
            // properties.
            _configurationService.Save(null);

            Dispatcher.Invoke(() =>
            {
                _compositeDisposable?.Dispose();
                ((Window)(HostScreen as AppRouterScreen).View).Close();
            });
        }
        catch (Exception ex)
        {
            _logger.Error(ex, ex.Message);
        }
    }

    private IObservable<Unit> SaveDefaultConfigObservable()
    {
        // Runs on a thread-pool task without the cancellation token, unlike load and close.
        return Observable.StartAsync(() => Task.Factory.StartNew(SaveDefaultConfig), RxApp.MainThreadScheduler);
    }

    private IObservable<Unit> SaveConfigObservable()
    {
        return Observable.StartAsync(() => Task.Factory.StartNew(SaveConfig), RxApp.MainThreadScheduler);
    }

    public string UrlPathSegment { get; }

    public IScreen HostScreen { get; }

    private void Load()
    {
        // Replaces _config on each load, so a later save writes onto the freshly loaded object.
        _config = _configurationService.Load();

        // The null-conditional checks make a missing or empty Connections list skip the summary.
        if (_config.AppSettings?.Connections?.Any() == true)
        {
            // Each connection becomes a five-line block, and blocks are separated by a dashed line
            // with blank lines around it. For example, two connections give two blocks and one
            // separator.
            Subs = string.Join("\n\n   -------------\n\n", _config.AppSettings.Connections.Select(x => $"TerminalId: {x.TerminalId}\nDeviceName: {x.DeviceName}\nComponentKey: {x.ComponentKey}\nLast online: {x.LastOnline} | Disconnected: {x.Disconnected}"));
        }

        LoyaltyEnabled = _config.LoyaltySettings.LoyaltyEnabled;
        BonusSpendEnabled = _config.LoyaltySettings.BonusSpendEnabled;
        BonusEarnEnabled = _config.LoyaltySettings.BonusEarnEnabled;

        PluginEnabled = _config.PluginEnabled;
        AppEnabled = _config.AppSettings.Enabled;
        AppSessionTimeout = _config.AppSettings.SessionExpirationTimeMinutes.ToString();
        AppBuildName = _config.AppSettings.BuildName;
    }
}
