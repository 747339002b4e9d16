/*
 * Builds the guest-screen context for this till from two sources: the device id from the
 * terminal-service configuration and the session lifetime from the remote configuration. It then
 * sends that context to a chosen device as a guest_screen_update_context task. The property makes
 * a new context and reads the configuration on every access, so each send reflects the
 * configuration at that moment.
 */
using Plugin.App.Models.Config;
using Plugin.App.Models.GuestScreen;
using Plugin.Sdk.Services;
using TerminalService.Sdk.Interfaces;
using TerminalService.Sdk.Models.Terminals;

namespace Plugin.App.Services;

/// <summary>
/// Контекст гостевого экрана этой кассы. Заказ в контексте пуст: заказы этот плагин не отслеживает.
/// </summary>
public sealed class GsContextService : IGsContextService
{
    private const string UpdateContextMethod = "guest_screen_update_context";

    private readonly ITerminalService _terminalService;
    private readonly ITerminalServiceConfiguration _terminalServiceConfiguration;
    private readonly RemoteConfigurationService<GuestScreenConfig> _configurationService;

    public GsContextService(
        ITerminalService terminalService,
        ITerminalServiceConfiguration terminalServiceConfiguration,
        RemoteConfigurationService<GuestScreenConfig> configurationService)
    {
        _terminalService = terminalService;
        _terminalServiceConfiguration = terminalServiceConfiguration;
        _configurationService = configurationService;
    }

    public GuestScreenContext GuestScreenContext => new()
    {
        TerminalId = _terminalServiceConfiguration.DeviceGuid,
        AppSettings = new ContextAppSettings
        {
            SessionExpirationTimeMinutes = _configurationService.Get().AppSettings.SessionExpirationTimeMinutes
        }
    };

    public void SendContext(Guid terminalId, string componentKey)
    {
        // The returned task is not awaited, so SendContext returns at once. The task lives 60
        // seconds after it is created.
        _terminalService.CreateTaskAsync(terminalId, componentKey, new TerminalTaskBody<object>
        {
            Method = UpdateContextMethod,
            RelativeExpiration = 60,
            Payload = GuestScreenContext
        });
    }
}
