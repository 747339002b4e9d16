namespace Plugin.App.Models.Config;

/// <summary>
/// Конфигурация плагина гостевого экрана
/// </summary>
public class GuestScreenConfig
{
    public bool PluginEnabled { get; set; }

    public AppSettings AppSettings { get; set; } = new();

    public LoyaltySettings LoyaltySettings { get; set; } = new();
}

/// <summary>
/// Настройки приложения гостевого экрана
/// </summary>
public class AppSettings
{
    public bool Enabled { get; set; }

    /// <summary>Канал сборок приложения.</summary>
    public string BuildName { get; set; }

    /// <summary>Адрес источника обновлений приложения (http или папка); пусто — источника нет.</summary>
    public string UpdateSourceUrl { get; set; }

    public int SessionExpirationTimeMinutes { get; set; }

    /// <summary>Время жизни QR кода подключения, минуты.</summary>
    public int QRCodeExpirationTime { get; set; }

    public List<AppConnection> Connections { get; set; } = new();
}

/// <summary>
/// Подключённое к кассе устройство
/// </summary>
public class AppConnection
{
    public Guid TerminalId { get; set; }

    public string ComponentKey { get; set; }

    public string DeviceName { get; set; }

    public DateTime LastOnline { get; set; }

    public bool Disconnected { get; set; }
}
