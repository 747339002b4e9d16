/*
 * Opens each plug-in window on its own background STA thread with its own dispatcher loop. The
 * window is an AppRouterScreen whose content is the requested view, and that view's model is
 * resolved from the Autofac scope with the screen passed in. Show blocks the caller until the
 * window has been shown or opening failed, and rethrows that failure. Closing the window shuts
 * down its dispatcher, which ends the thread.
 */
using System.Threading;
using System.Windows.Threading;
using Autofac;
using Plugin.App.Interfaces;
using Plugin.App.Views;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;

namespace Plugin.App.Services;

/// <summary>
/// Открывает окна плагина, каждое на своём потоке WPF. Ни одно поле и ни одна сигнатура здесь не называет тип WPF:
/// там, где WPF нет, ошибка загрузки приходит вызывающему из методов Show.
/// </summary>
public sealed class ViewService : IViewService
{
    private readonly ILifetimeScope _scope;

    public ViewService(ILifetimeScope scope)
    {
        _scope = scope;
    }

    public void ShowGuestScreenConnection() => Show(screen => new GuestScreenConnectionView
    {
        DataContext = _scope.Resolve<GuestScreenConnectionViewModel>(TypedParameter.From(screen))
    });

    public void ShowGuestScreenConfigurator() => Show(screen => new GuestScreenConfiguratorView
    {
        DataContext = _scope.Resolve<GuestScreenConfiguratorViewModel>(TypedParameter.From(screen))
    });

    private static void Show(Func<IScreen, object> view)
    {
        // Carries the outcome of opening from the window thread back to the blocked caller.
        var opened = new TaskCompletionSource<bool>();
        var thread = new Thread(() =>
        {
            try
            {
                Run(view, opened);
            }
            catch (Exception ex)
            {
                // TrySet does nothing once SetResult has run, so an exception raised after the
                // window opened only ends this thread.
                opened.TrySetException(ex);
            }
        });
        // WPF windows need an STA thread; as a background thread it doesn't keep the process
        // alive.
        thread.SetApartmentState(ApartmentState.STA);
        thread.IsBackground = true;
        thread.Start();
        // Blocks until Run signals or opening fails; GetResult rethrows the original exception,
        // not an AggregateException.
        opened.Task.GetAwaiter().GetResult();
    }

    private static void Run(Func<IScreen, object> view, TaskCompletionSource<bool> opened)
    {
        var screen = new AppRouterScreen();
        // The screen exists before the view is built because the view model is given that screen.
        screen.Content = view(screen);
        // Without this shutdown, Dispatcher.Run would never return and the thread would outlive
        // its window.
        screen.Closed += (_, _) => screen.Dispatcher.InvokeShutdown();
        screen.Show();
        // Signalled before Dispatcher.Run, which blocks until the window closes.
        opened.SetResult(true);
        Dispatcher.Run();
    }
}
