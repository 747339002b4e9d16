/*
 * Serves two terminal task methods for guest screens. "get_screens_info" enumerates the monitors
 * attached to this machine, logs a readable summary at debug level and completes the task with a
 * list of ScreenInfo records. "guest_screen_subscribe" registers or refreshes a device connection
 * in the remote GuestScreenConfig and saves it. It then completes the task with the current guest
 * screen context and sends that context to the subscribing terminal and component. Both handlers
 * turn any exception into a Failed completion carrying the exception message.
 */
using System.Text;
using Plugin.App.Models.Config;
using Plugin.App.Models.Tasks;
using Plugin.App.Services;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Serilog;
using TerminalService.Sdk.Enums;
using TerminalService.Sdk.Interfaces;
using TerminalService.Sdk.Models.Terminals;

namespace Plugin.App.EventsHandlers;

/// <summary>
/// Обработчик задач терминала для гостевой экранов
/// </summary>
[Precreation]
public sealed class GsTaskHandler : IEventsHandler
{
    private const string TaskAppSubscribeMethod = "guest_screen_subscribe";
    private const string TaskGetScreensInfo = "get_screens_info";

    private readonly RemoteConfigurationService<GuestScreenConfig> _configurationService;
    private readonly IOperationService _operationService;
    private readonly ITerminalService _terminalService;
    private readonly IGsContextService _contextService;
    private readonly ILogger _logger;

    /// <summary>
    /// Конструктор обработчик задач терминала для гостевой экранов
    /// </summary>
    /// <param name="configurationService">Сервис конфигурации</param>
    /// <param name="operationService">Сервис операций POS</param>
    /// <param name="terminalService">Сервис терминала</param>
    /// <param name="contextService">Сервис управления контекстом гостевых экранов</param>
    /// <param name="logger">Логгер</param>
    public GsTaskHandler(
        RemoteConfigurationService<GuestScreenConfig> configurationService,
        IOperationService operationService,
        ITerminalService terminalService,
        IGsContextService contextService,
        ILogger logger)
    {
        _configurationService = configurationService;
        _operationService = operationService;
        _terminalService = terminalService;
        _contextService = contextService;
        _logger = logger;

        _terminalService.SubscribeTaskCreated<AppSubscribePayload>(TaskAppSubscribeMethod, OnAppSubscribe);
        _terminalService.SubscribeTaskCreated<object>(TaskGetScreensInfo, OnGetScreensInfo);
    }

    /// <summary>
    /// Reads Screen.AllScreens on each call, so the result reflects the monitors present when the
    /// task arrives; the StringBuilder text only goes to the log, while the ScreenInfo list is the
    /// task result.
    /// </summary>
    private void OnGetScreensInfo(TerminalTask<object> task)
    {
        try
        {
            var screens = System.Windows.Forms.Screen.AllScreens;
            var result = new List<ScreenInfo>();
            var sb = new StringBuilder();
            sb.AppendLine().AppendLine($"Найдено экранов: {screens.Length}");
            sb.AppendLine();

            foreach (var screen in screens)
            {
                var location = GetScreenLocation(screen);
                // Values come from Bounds in virtual-screen pixels; e.g. a 1920x1080 monitor left
                // of the primary gives Resolution "1920x1080" and Position "X=-1920, Y=0".
                var screenInfo = new ScreenInfo
                {
                    DeviceName = screen.DeviceName,
                    Primary = screen.Primary,
                    Resolution = $"{screen.Bounds.Width}x{screen.Bounds.Height}",
                    Position = $"X={screen.Bounds.Left}, Y={screen.Bounds.Top}",
                    Location = location
                };

                result.Add(screenInfo);
                sb.AppendLine($"[Экран] {screenInfo.DeviceName}");
                sb.AppendLine($"  Primary: {screenInfo.Primary}");
                sb.AppendLine($"  Resolution: {screenInfo.Resolution}");
                sb.AppendLine($"  Position: {screenInfo.Position}");
                sb.AppendLine($"  Расположение: {screenInfo.Location}");
                sb.AppendLine();
            }

            _logger.Debug(sb.ToString());

            _terminalService.TaskCompleteAsync(task.Id, TerminalTaskStatus.Completed, result);
        }
        catch (Exception ex)
        {
            SendTaskFailedWithLog(task.Id, task.Method, ex.Message);
        }
    }

    /// <summary>
    /// Classifies by Bounds.Left relative to the primary monitor, whose top-left is the
    /// virtual-screen origin. The primary check comes first, a negative X means left and a positive
    /// X means right. A non-primary screen at X=0, such as one placed directly above or below, is
    /// reported as a generic additional screen.
    /// </summary>
    private string GetScreenLocation(System.Windows.Forms.Screen screen)
    {
        if (screen.Primary)
            return "Основной экран";
        if (screen.Bounds.Left < 0)
            return "Слева от основного";
        if (screen.Bounds.Left > 0)
            return "Справа от основного";
        return "Дополнительный экран";
    }

    /// <summary>
    /// Validates the payload, adds or updates the connection keyed by the TerminalId and
    /// ComponentKey pair, saves, and then replies and pushes the context.
    /// </summary>
    private void OnAppSubscribe(TerminalTask<AppSubscribePayload> task)
    {
        try
        {
            // The configuration is loaded before validation, so it is read even for a payload that
            // is then rejected.
            var settings = _configurationService.Get();

            // A null payload or an empty TerminalId logs a warning and returns before any save,
            // completion call or context send.
            if (task.Payload == null || task.Payload.TerminalId == Guid.Empty)
            {
                _logger.WithoutSentry().Warning("Подписка не была создана т.к. пейлоад задачи содержал неверные данные");
                return;
            }

            // A connection matches only when both TerminalId and ComponentKey are equal, so one
            // terminal can hold separate entries for different components.
            var connection = settings.AppSettings.Connections.FirstOrDefault(x =>
                x.TerminalId == task.Payload.TerminalId && x.ComponentKey == task.Payload.ComponentKey);

            // On reconnection, updates the stored device name, stamps LastOnline in UTC and clears
            // Disconnected, then shows a POS notification.
            if (connection != null)
            {
                connection.DeviceName = task.Payload.DeviceName;
                connection.LastOnline = DateTime.UtcNow;
                connection.Disconnected = false;
                _logger.Information($"Устройство {task.Payload.DeviceName} успешно переподключено");
                _operationService.AddNotificationMessage($"Устройство {task.Payload.DeviceName} успешно переподключено");
            }
            else
            {
                // For a new pair, the added entry starts connected, with LastOnline set to the
                // current UTC time.
                settings.AppSettings.Connections.Add(new AppConnection
                {
                    TerminalId = task.Payload.TerminalId,
                    ComponentKey = task.Payload.ComponentKey,
                    DeviceName = task.Payload.DeviceName,
                    Disconnected = false,
                    LastOnline = DateTime.UtcNow
                });

                _logger.Information($"Устройство {task.Payload.DeviceName} успешно подключено");
                _operationService.AddNotificationMessage($"Устройство {task.Payload.DeviceName} успешно подключено");
            }

            // Saved before the task is completed, so a failing save ends in the catch and the task
            // is reported Failed.
            _configurationService.Save(settings);

            _logger.Debug("Контекст будет отправлен на терминал {Ids} т.к. была получена задача подписки", task.Payload.TerminalId);
            // The current GuestScreenContext is returned as the task result; SendContext then also
            // targets the same terminal and component directly.
            _terminalService.TaskCompleteAsync(task.Id, TerminalTaskStatus.Completed, _contextService.GuestScreenContext);
            _contextService.SendContext(task.Payload.TerminalId, task.Payload.ComponentKey);

        }
        catch (Exception ex)
        {
            SendTaskFailedWithLog(task.Id, task.Method, ex.Message);
        }
    }

    /// <summary>
    /// Logs the error and completes the task as Failed with the message as its result; shared by
    /// both task handlers.
    /// </summary>
    private void SendTaskFailedWithLog(Guid taskId, string taskName, string errorMessage)
    {
        _logger.WithoutSentry().Error("task {TaskName}, error message: {Message}", taskName, errorMessage);
        _terminalService.TaskCompleteAsync(taskId, TerminalTaskStatus.Failed, errorMessage);
    }

    /// <summary>
    /// Освобождение ресурсов (подписок и т.д.)
    /// </summary>
    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }
}
