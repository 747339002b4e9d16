/*
 * Answers terminal tasks with method "update_eq_context" by calling ForceNotify on the queue
 * context service and then completing the task with the current DynamicContext as its result. Any
 * exception from these calls is logged, and the task is then completed as Failed with the
 * exception message.
 */
using Plugin.App.Services;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Interfaces;
using Serilog;
using TerminalService.Sdk.Enums;
using TerminalService.Sdk.Interfaces;
using TerminalService.Sdk.Models.Terminals;

namespace Plugin.App.EventsHandlers;

/// <summary>
/// Обработчик задач терминала для электронной очереди
/// </summary>
[Precreation]
public sealed class EqTaskHandler : IEventsHandler
{
    private const string UpdateEqContextMethod = "update_eq_context";

    private readonly ITerminalService _terminalService;
    private readonly IEqContextService _contextService;
    private readonly ILogger _logger;

    /// <summary>
    /// Конструктор обработчика задач
    /// </summary>
    /// <param name="terminalService">Сервис терминала</param>
    /// <param name="contextService">Сервис контекста электронной очереди</param>
    /// <param name="logger">Логгер</param>
    public EqTaskHandler(
        ITerminalService terminalService,
        IEqContextService contextService,
        ILogger logger)
    {
        _terminalService = terminalService;
        _contextService = contextService;
        _logger = logger;
        // Registered in the constructor, so tasks are handled from the moment the handler is
        // created.
        _terminalService.SubscribeTaskCreated<object>(UpdateEqContextMethod, OnUpdateContext);
    }

    private void OnUpdateContext(TerminalTask<object> task)
    {
        try
        {
            _logger.Information("Контекст электронной очереди будет переотправлен, т.к. была получена задача {TaskName}", task.Method);

            // ForceNotify runs before the completion call; if it throws, the task is reported
            // Failed instead of Completed.
            _contextService.ForceNotify();
            _terminalService.TaskCompleteAsync(task.Id, TerminalTaskStatus.Completed, _contextService.DynamicContext);
        }
        catch (Exception ex)
        {
            SendTaskFailedWithLog(task.Id, task.Method, ex.Message);
        }
    }

    /// <summary>
    /// Logs the error and reports the task Failed with errorMessage as its result; called from the
    /// catch in OnUpdateContext.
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
