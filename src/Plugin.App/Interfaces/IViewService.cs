namespace Plugin.App.Interfaces;

/// <summary>
/// Открывает окна плагина
/// </summary>
public interface IViewService
{
    void ShowGuestScreenConnection();

    void ShowGuestScreenConfigurator();
}
