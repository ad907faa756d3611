/*
 * Reports whether the apps tray is enabled from the "loadoutsEligible" bool setting, and relays
 * changes to it. It watches every sent message for an app-setting-changed event that carries this
 * key with a JSON true or false value. For each such event it sends an apps-tray enable-changed
 * message to all connections.
 */
using System.Text.Json;

using GG.Models.WebSocket.Events;
using GG.Services.ApplicationSettings;
using GG.Services.EventManager;
using GG.Services.Socket.Server;

namespace GG.Services.AppsTray;

public class AppsTrayService: IAppsTrayService
{
    private const string LoadoutsEligibleKey = "loadoutsEligible";
    private readonly IEventManagerService _eventManagerService;
    private readonly IApplicationSettingsService _applicationSettingsService;

    public AppsTrayService(IEventManagerService eventManagerService, IApplicationSettingsService applicationSettingsService)
    {
        _eventManagerService = eventManagerService ?? throw new ArgumentNullException(nameof(eventManagerService));
        _applicationSettingsService = applicationSettingsService ?? throw new ArgumentNullException(nameof(applicationSettingsService));
        // The subscription is never removed, so the handler stays attached for as long as the
        // event manager lives.
        _eventManagerService.MessageSent += OnAppsSettingsChange;
    }

    public bool IsAppsTrayEnabled()
    {
        // An unknown key or a non-bool setting makes GetBool log and return false, so the tray
        // then reads as disabled.
        return _applicationSettingsService.GetBool(LoadoutsEligibleKey);
    }

    private void OnAppsSettingsChange(object? sender, EventMessageSentEventArgs e)
    {
        if (e.Message.Event != AppSettingChangedMessage.s_appSettingChanged || e.Message.Data == null)
        {
            return;
        }

        // Data may already be a JsonElement or may be some other object; the other objects are
        // serialized first, so both kinds go through the same JSON checks.
        JsonElement data = e.Message.Data is JsonElement element
            ? element
            : JsonSerializer.SerializeToElement(e.Message.Data);

        if (data.ValueKind != JsonValueKind.Object || !data.TryGetProperty("key", out JsonElement key))
        {
            return;
        }

        // A missing or non-string key, another key, or a value that is not a JSON boolean ends the
        // handler; a string such as "true" does not count.
        if (key.GetString() is not LoadoutsEligibleKey || !data.TryGetProperty("value", out JsonElement value) ||
            (value.ValueKind != JsonValueKind.True && value.ValueKind != JsonValueKind.False))
        {
            return;
        }

        bool isEligible = value.GetBoolean();

        _eventManagerService.SendMessage(AppsTrayEnableChangedMessage.Build(isEligible), ConnectionGroup.All);
    }
}
