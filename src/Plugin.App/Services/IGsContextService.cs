using Plugin.App.Models.GuestScreen;

namespace Plugin.App.Services;

/// <summary>
/// Контекст гостевого экрана этой кассы
/// </summary>
public interface IGsContextService
{
    GuestScreenContext GuestScreenContext { get; }

    /// <summary>Отправляет контекст устройству задачей guest_screen_update_context.</summary>
    void SendContext(Guid terminalId, string componentKey);
}
