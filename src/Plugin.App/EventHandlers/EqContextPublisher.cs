/*
 * Pushes the electronic queue dynamic context to devices of the "electronic-queue-app" component
 * as terminal tasks. The constructor subscribes to DynamicContextChanged and then publishes the
 * current context once, so devices get it without waiting for the first change. Each publication
 * reads the current org-structure snapshot and sends the same task body twice: once filtered by
 * terminal-group id and once by restaurant id. Either target is skipped, with a log entry, when
 * its id is not yet known. A terminal for which TerminalHelper.IsMainTerminal returns false
 * publishes nothing.
 */
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Plugin.App.Helpers;
using Plugin.App.Models.ElectronicQueue;
using Plugin.App.Services;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Models;
using Resto.Front.Api;
using TerminalService.Sdk.Interfaces;
using TerminalService.Sdk.Models.Terminals;
using LazyCache;
using Serilog;

namespace Plugin.App.EventHandlers;

/// <summary>
/// Публикатор контекста электронной очереди на мобильные устройства
/// </summary>
[Precreation]
public sealed class EqContextPublisher : IEventsHandler
{
    private const string TargetComponentName = "electronic-queue-app";
    private const string TerminalGroupSubscriptionKey = "Subscription.ElectronicQueue.TerminalGroup.Id";
    private const string RestaurantSubscriptionKey = "Subscription.ElectronicQueue.Restaurant.Id";
    /// <summary>
    /// Method and the 60 relative expiration are set once in the constructor; PublishContext sets
    /// Payload on this body before each send.
    /// </summary>
    private readonly TerminalTaskBody<object> _templateTaskBody;
    private readonly IOperationService _operationService;
    private readonly IEqContextService _eqContextService;
    private readonly ITerminalService _terminalService;
    private readonly IAppCache _appCache;
    private readonly IOrgStructureContext _orgStructureContext;
    private readonly ILogger _logger;
    /// <summary>
    /// Holds the DynamicContextChanged subscription so Dispose can end it.
    /// </summary>
    private readonly CompositeDisposable _disposables = new();

    /// <summary>
    /// Конструктор
    /// </summary>
    public EqContextPublisher(
        IOperationService operationService,
        IEqContextService eqContextService,
        ITerminalService terminalService,
        IAppCache appCache,
        IOrgStructureContext orgStructureContext,
        ILogger logger)
    {
        _operationService = operationService;
        _eqContextService = eqContextService;
        _terminalService = terminalService;
        _appCache = appCache;
        _orgStructureContext = orgStructureContext;
        _logger = logger;

        _templateTaskBody = new TerminalTaskBody<object>()
        {
            Method = "eq_update_context",
            RelativeExpiration = 60
        };

        // The subscription is made before the initial publish, so changes raised after
        // construction are also sent.
        _eqContextService.DynamicContextChanged.Subscribe(PublishContext).DisposeWith(_disposables);
        PublishContext(_eqContextService.DynamicContext);
    }

    private void PublishContext(ElectronicQueueDynamicContext context)
    {
        _logger.Information("[ServiceName] Сработало событие изменения контекста электронной очереди.", nameof(EqContextPublisher));

        // Non-main terminals return here, before the org structure is read or anything is sent.
        if (!TerminalHelper.IsMainTerminal(_operationService, _appCache))
        {
            return;
        }

        var body = _templateTaskBody;
        body.Payload = context;

        // A null context or a null Current gives a null snapshot, which ReadNodeId turns into no
        // id.
        var snapshot = _orgStructureContext?.Current;
        var terminalGroupId = ReadNodeId(snapshot, snapshot?.TerminalGroup);
        var restaurantId = ReadNodeId(snapshot, snapshot?.Unit);

        // The group and restaurant sends are independent: with a group id but no restaurant id,
        // only the group task is created and the restaurant skip is logged.
        if (terminalGroupId.HasValue)
        {
            _terminalService.BulkCreateTaskAsync(TargetComponentName, Filter(TerminalGroupSubscriptionKey, terminalGroupId.Value),
                new List<TerminalTaskBody<object>> { body });
        }
        else
        {
            _logger.Information("[ServiceName] Публикация по группе пропущена: id оргструктуры ещё нет.", nameof(EqContextPublisher));
        }

        if (restaurantId.HasValue)
        {
            _terminalService.BulkCreateTaskAsync(TargetComponentName, Filter(RestaurantSubscriptionKey, restaurantId.Value),
                new List<TerminalTaskBody<object>> { body });
        }
        else
        {
            _logger.Information("[ServiceName] Публикация по ресторану пропущена: id оргструктуры ещё нет.", nameof(EqContextPublisher));
        }
    }

    /// <summary>
    /// Returns the node id only when the snapshot is non-null with IsAvailable true, the node is
    /// non-null and its id is not Guid.Empty; e.g. an available snapshot with a null Unit gives
    /// null.
    /// </summary>
    private static Guid? ReadNodeId(OrgStructureSnapshot? current, OrgStructureNode? node)
    {
        return current is { IsAvailable: true } && node is { Id: var id } && id != Guid.Empty
            ? id
            : null;
    }

    /// <summary>
    /// Builds a filter with a single attribute, mapping the key to the id in Guid's default
    /// hyphenated string form.
    /// </summary>
    private static TerminalFilter Filter(string key, Guid id)
    {
        return new TerminalFilter
        {
            Attributes = new Dictionary<string, string> { { key, id.ToString() } }
        };
    }

    public void Dispose()
    {
        _disposables.Dispose();
    }
}
