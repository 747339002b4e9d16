// Stand-in for Plugin.Sdk.Wpf, the maker's WPF part of the plug-in SDK: the admin check, the dialog service
// (here it prints the notification on standard output) and the window that hosts a plug-in's view.
using System.Windows;
using Newtonsoft.Json;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace Plugin.Sdk.Wpf.Interfaces
{
    public interface IDialogService
    {
        void ShowNotification(string title, string text, string button);
    }
}

namespace Plugin.Sdk.Wpf.Services
{
    public sealed class DialogService : Plugin.Sdk.Wpf.Interfaces.IDialogService
    {
        public void ShowNotification(string title, string text, string button) =>
            Console.WriteLine(JsonConvert.SerializeObject(new { dialog = title, text, button }));
    }
}

namespace Plugin.Sdk.Wpf.Extensions
{
    public static class ViewManagerExtensions
    {
        /// <summary>Asks for a PIN; true only when the host knows it as an administrator's.</summary>
        public static bool CheckAdminPermission(this IViewManager viewManager) =>
            viewManager.ShowPinDialog("Введите пин-код администратора") is { } pin && PluginContext.Operations.IsAdministratorPin(pin);
    }
}

namespace Plugin.Sdk.Wpf.ViewModels
{
    /// <summary>The window of a plug-in screen: it shows the view set as its content.</summary>
    public class AppRouterScreen : Window, IScreen
    {
        public RoutingState Router { get; } = new();

        public Window View => this;
    }
}
