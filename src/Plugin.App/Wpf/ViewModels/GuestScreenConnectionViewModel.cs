/*
 * View model for a window that shows a short-lived numeric code and its QR image for connecting a
 * guest screen device. A one-second timer on the main scheduler drives RunQrCodeTickAsync. While
 * ValueExpires is positive, each tick counts it down. At zero, the tick makes a new six-digit key
 * and stores a connection payload under it through the payload client. On success it shows the
 * key, renders its QR image and restarts the countdown. Until the terminal group id can be read, a
 * placeholder message is shown instead. Closing disposes the timer subscription and the commands,
 * which stops the ticks.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Clients.Payload.Interfaces;
using Clients.Payload.Models;
using Plugin.App.Helpers;
using Plugin.App.Models.Payload;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api;
using Serilog;
using TerminalService.Sdk.Interfaces;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.App.Models.Config;

namespace Plugin.App.Wpf.ViewModels;

public class GuestScreenConnectionViewModel : ReactiveObject, IRoutableViewModel
{
    private const string QRLoadingMessage = "Выполняется генерация QR кода";
    private const string PlaceUnknownMessage = "Место кассы в сети ещё не определено. Код появится сам, когда оно станет известно.";
    /// <summary>
    /// A composite format with a single slot, so the QR image encodes the key text unchanged.
    /// </summary>
    private const string QRCodeTemplate = "{0}";
    /// <summary>
    /// Number of decimal digits in each generated key.
    /// </summary>
    private const int QrKeyLength = 6;

    private readonly IDialogService _dialogService;
    private readonly IPayloadClient _payloadClient;
    private readonly IOrgStructureContext _orgStructureContext;
    private readonly IOperationService _operationService;
    private readonly ITerminalServiceConfiguration _terminalServiceConfiguration;
    private readonly ILogger _logger;
    /// <summary>
    /// Fixed for the window's lifetime, because it is read from config once in the constructor.
    /// </summary>
    private readonly TimeSpan _qrExpirationTime;
    private readonly RemoteConfigurationService<GuestScreenConfig> _configurationService;

    private Dispatcher Dispatcher => (HostScreen as AppRouterScreen)?.View.Dispatcher;
    private readonly CompositeDisposable _compositeDisposable = new();
    private readonly CancellationTokenSource _tokenSource = new();
    /// <summary>
    /// Команда на отображение информации
    /// </summary>
    public ReactiveCommand<Unit, Unit> ShowInfoCommand { get; }

    /// <summary>
    /// Команда закрытия окна
    /// </summary>
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    /// <summary>
    /// Значение QR кода для отображения
    /// </summary>
    [Reactive]
    public string QRCodeValue { get; set; }

    /// <summary>
    /// Через сколько истечёт значение QR кода
    /// </summary>
    [Reactive]
    public TimeSpan ValueExpires { get; set; }

    /// <summary>
    /// Изображение QR кода
    /// </summary>
    [Reactive]
    public BitmapImage QRCodeImage { get; set; }

    public string UrlPathSegment { get; }
        
    public IScreen HostScreen { get; }

    public GuestScreenConnectionViewModel(IOperationService operationService, ITerminalServiceConfiguration terminalServiceConfiguration, IDialogService dialogService, ILogger logger, RemoteConfigurationService<GuestScreenConfig> configurationService, IPayloadClient payloadClient , IOrgStructureContext orgStructureContext, IScreen screen)
    {
        _dialogService = dialogService;
        _payloadClient = payloadClient;

        _orgStructureContext = orgStructureContext; 
        _operationService = operationService;
        _terminalServiceConfiguration = terminalServiceConfiguration;
        _configurationService = configurationService;


        HostScreen = screen;
        _logger = logger;

        QRCodeImage = null;
        // Initial text before the first tick: the placeholder when the group id is unknown, the
        // loading message otherwise.
        QRCodeValue = ConnectionPayload.TryReadTerminalGroupId(_orgStructureContext) == null 
            ? PlaceUnknownMessage 
            : QRLoadingMessage;

        int qrCodeTime = _configurationService.Get().AppSettings.QRCodeExpirationTime;
        // Zero or negative configured values fall back to 5 minutes. For example, a setting of 3
        // gives a 3-minute countdown, which is 180 one-second ticks between keys.
        if (qrCodeTime <= 0)
        {
            qrCodeTime = 5;
        }

        _qrExpirationTime = qrCodeTime.Minutes();

        // Zero makes the first tick, one second after construction, generate a key straight away.
        ValueExpires = TimeSpan.Zero;

        // Each tick becomes a deferred async run. Concat subscribes to these runs one after
        // another, so a slow tick delays later ones instead of overlapping them.
        Observable.Timer(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1), RxApp.MainThreadScheduler)
            .Select(_ => Observable.FromAsync(RunQrCodeTickAsync))
            .Concat()
            .Subscribe(_ =>{}, ex => {
                // Reached only for exceptions outside the try in RunQrCodeTickAsync, since that
                // method catches its own. An error here ends the timer stream.
                _logger.Error(ex, "QR Tick failed");
            }, () => {
                _logger.Information("QR Tick stream completed");
            })
            .DisposeWith(_compositeDisposable);


        CloseCommand = ReactiveCommand.CreateFromObservable(CloseCommandHandle).DisposeWith(_compositeDisposable);
        ShowInfoCommand = ReactiveCommand.CreateFromObservable(ShowInfoObservable).DisposeWith(_compositeDisposable);

        // Logs ShowInfoCommand failures so ReactiveUI does not rethrow them through its default
        // handler.
        ShowInfoCommand.ThrownExceptions
            .Subscribe(ex => {
                _logger?.Information(ex, ex.Message);
            })
            .DisposeWith(_compositeDisposable);
    }

    private async Task RunQrCodeTickAsync()
    {
        try
        {
            // Regeneration starts only once the countdown is at or below zero; until then each
            // tick subtracts one second.
            if (ValueExpires <= TimeSpan.Zero)
            {
                var orgTerminalGroupId = ConnectionPayload.TryReadTerminalGroupId(_orgStructureContext);

                // With no group id yet, the tick shows the placeholder and leaves ValueExpires at
                // zero, so the next tick checks again.
                if (orgTerminalGroupId == null)
                {
                    Dispatcher.Invoke(() => {
                        QRCodeImage = null;
                        QRCodeValue = PlaceUnknownMessage;
                    });
                    return;
                }

                ClearQRCode();
                // If the payload is not stored, ValueExpires stays zero and the loading message
                // stays up. The next tick then tries again with a new key.
                await OnConnectionExpiredAsync();
                return;
            }

            Dispatcher.Invoke(() => {
                // The decrement runs on the UI dispatcher so the bound countdown changes on the
                // view's thread.
                ValueExpires -= TimeSpan.FromSeconds(1);
            });
        }
        catch(Exception ex)
        {
            // Failures, including exceptions from the payload client, are logged here and the
            // timer keeps running.
            _logger.Error(ex, ex.Message);
        }
    }

    private void ClearQRCode()
    {
        QRCodeImage = null;
        QRCodeValue = QRLoadingMessage;
    }

    private async Task OnConnectionExpiredAsync()
    {
        var orgTerminalGroupId = ConnectionPayload.TryReadTerminalGroupId(_orgStructureContext);

        if (orgTerminalGroupId == null)
        {
            QRCodeImage = null;
            QRCodeValue = PlaceUnknownMessage;
            return;
        }

        // A fresh key is made for every attempt, so a failed store is never retried under the same
        // key.
        var payloadKey = GenerateKey();
        var payload = GeneratePayload(
            _terminalServiceConfiguration,
            _operationService,
            _qrExpirationTime,
            orgTerminalGroupId.Value);

        // Display values change only after the client confirms the store, so a shown key is one
        // the client accepted.
        if (await TrySetPayload(payloadKey, payload))
        {
            QRCodeValue = payloadKey;
            QRCodeImage = QrCodeHelper.GenerateQrCode(string.Format(QRCodeTemplate, QRCodeValue));
            // Restarts the countdown at the full expiration, which is the same span sent as the
            // payload's lifetime.
            ValueExpires = _qrExpirationTime;
        }
    }

    private IObservable<Unit> CloseCommandHandle()
    {
        return Observable.StartAsync(() => Task.Factory.StartNew(() => {
            Dispatcher.Invoke(() => {
                // Disposing first ends the timer subscription and the commands; Close then runs on
                // the UI thread.
                _compositeDisposable?.Dispose();
                ((Window)(HostScreen as AppRouterScreen).View).Close();
            });
        }, _tokenSource.Token), RxApp.MainThreadScheduler);
    }
        
    private void ShowInfo()
    {
        try
        {
            // ShowInfo runs on a thread-pool task, so the dialog is opened through the dispatcher
            // on the UI thread.
            Dispatcher.Invoke(() =>
            {
                _dialogService.ShowNotification(
                    "Информация",
                    "Для подключения устройства гостевого экрана отсканируйте QR через 'Присоединить устройство' в настройках приложения, или введите номер подключения вручную, при успешном подключении отобразится нотификация",
                    "Закрыть");
            });
        }
        catch (Exception ex)
        {
            _logger.Error(ex, ex.Message);
        }

    }
    private IObservable<Unit> ShowInfoObservable()
    {
        return Observable.StartAsync(() => Task.Factory.StartNew(ShowInfo), RxApp.MainThreadScheduler);
    }

    private string GenerateKey()
    {
        // Builds the key one random byte at a time from a cryptographic generator until it has
        // QrKeyLength digits. Leading zeros are kept because the key is a string.
        using (var rand = RandomNumberGenerator.Create())
        {
            var builder = new StringBuilder(QrKeyLength);
            var buffer = new byte[1];
            while (builder.Length < QrKeyLength)
            {
                rand.GetBytes(buffer);
                // Bytes 250 to 255 are dropped so each digit 0 to 9 comes from exactly 25 byte
                // values. For example, 137 gives 7, while 252 is discarded and another byte is
                // drawn.
                if (buffer[0] < 250)
                {
                    builder.Append(buffer[0] % 10);
                }
            }

            return builder.ToString();
        }
    }
    private async Task<bool> TrySetPayload(string payloadKey, SetPayloadModel payload)
    {
        var response = await _payloadClient.SetInfoAsync(payloadKey, payload);
        // Any non-null response counts as success. Exceptions from SetInfoAsync are not caught
        // here and reach the tick's catch.
        return response is not null;
    }

    private SetPayloadModel GeneratePayload(
        ITerminalServiceConfiguration terminalServiceConfiguration,
        IOperationService operationService,
        TimeSpan expiration,
        Guid orgTerminalGroupId)
    {
        // Expiration is sent in whole minutes, truncated by the int cast. Because the span comes
        // from an integer minute setting such as 5, nothing is lost.
        var model = new SetPayloadModel
        {
            Expiration = (int)expiration.TotalMinutes,
            Payload = new ConnectionPayload(terminalServiceConfiguration, operationService, orgTerminalGroupId)
        };

        return model;
    }
}
