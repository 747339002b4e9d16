/*
 * Adds guest-screen entries to the POS plugins menu and opens the matching views when they are
 * pressed. Services are resolved from the Autofac lifetime scope in the constructor. Each menu
 * button registration is kept in a CompositeDisposable, and Dispose releases them together. The
 * configurator button appears only when ReleaseType is "dev" or "test", while the connection
 * button is always added.
 */
using System.Reactive.Disposables;
using Autofac;
using Plugin.App.Interfaces;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Wpf.Extensions;
using Plugin.Sdk.Wpf.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.App.EventsHandlers;

/// <summary>
/// Обработчик события нажатия кнопки плагина
/// </summary>
[Precreation]
public sealed class PluginButtonHandler : IEventsHandler
{
    private readonly IOperationService _operations;
    private readonly IViewService _viewService;
    private readonly IDialogService _dialogService;
    private readonly ILogger _logger;
    private readonly ILifetimeScope _scope;
    private readonly CompositeDisposable _subscription = new();

    #region Ctor

    /// <summary>
    /// Конструктор обработчика события нажатия кнопки плагина
    /// </summary>
    public PluginButtonHandler(ILifetimeScope lifetimeScope)
    {
        _operations = lifetimeScope.Resolve<IOperationService>();
        _viewService = lifetimeScope.Resolve<IViewService>();
        _dialogService = lifetimeScope.Resolve<IDialogService>();
        _logger = lifetimeScope.Resolve<ILogger>();
        _scope = lifetimeScope;

        // The comparison is exact and case-sensitive: a ReleaseType of "Dev" or "prod" adds only
        // the connection button.
        var releaseType = _scope.Resolve<IGeneralConstantsService>().ReleaseType;
        if (releaseType == "dev" || releaseType == "test")
        {
            _operations.AddButtonToPluginsMenu("DEV | Конфигурация GuestScreen", OpenGuestScreenConfigurator)
                .DisposeWith(_subscription);
        }

        _operations.AddButtonToPluginsMenu("Гостевой экран. Подключение приложения", OpenGuestScreenConnection)
            .DisposeWith(_subscription);
    }

    /// <summary>
    /// Opens the configurator without a permission check; the menu argument is ignored, and any
    /// exception is logged rather than rethrown.
    /// </summary>
    private void OpenGuestScreenConfigurator((IViewManager, IReceiptPrinter) _)
    {
        try
        {
            _viewService.ShowGuestScreenConfigurator();
        }
        catch (Exception ex)
        {
            _logger.Error(ex, ex.Message);
        }
    }

    private void OpenGuestScreenConnection((IViewManager, IReceiptPrinter) arg)
    {
        try
        {
            // Item1 is the view manager passed by the menu; without admin permission, a
            // notification is shown instead of the connection view.
            if (arg.Item1.CheckAdminPermission())
            {
                _viewService.ShowGuestScreenConnection();
            }
            else
            {
                _dialogService.ShowNotification("Ошибка",
                    "Для конфигурации плагина необходимо использовать пин код пользователя с правами администратора.",
                    "Назад");
            }
        }
        catch (Exception ex)
        {
            // Errors are only logged, so a failure in the permission check or the view does not
            // propagate out of the menu callback.
            _logger.Error(ex, ex.Message);
        }
    }

    #endregion

    /// <summary>
    /// Освобождение ресурсов (подписок и т.д.)
    /// </summary>
    public void Dispose()
    {
        // Disposing the composite releases every menu button registration made in the constructor.
        _subscription.Dispose();
        GC.SuppressFinalize(this);
    }
}
