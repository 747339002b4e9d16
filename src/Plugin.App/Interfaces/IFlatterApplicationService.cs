namespace Plugin.App.Interfaces;

/// <summary>
/// Обновление и запуск приложения гостевого экрана
/// </summary>
public interface IFlatterApplicationService
{
    /// <summary>Последняя версия в канале сборок конфига; null, если её не узнать.</summary>
    string GetLatestAppVersion();

    string GetInstalledAppVersion();

    string GetInstalledAppBuild();

    /// <summary>Скачивает версию; путь к архиву или null, если скачать не удалось.</summary>
    string DownloadApp(string version);

    void InstallApp(string installer, string version, string buildName);

    void LaunchApp();
}
