/*
 * Tests ApplicationSettingsService backed by ApplicationSettingsRepository on a test database,
 * with an event manager that records what it is asked to send. A successful Set stores the value,
 * raises SettingChanged and broadcasts one message to all connections. A new service on the same
 * repository then reads the stored value. A value of the wrong type is rejected before any of
 * these steps.
 */
using System.Text.Json;
using GG.Database.Entities;
using GG.Models.Eventing;
using GG.Services.ApplicationSettings;
using GG.Services.EventManager;
using GG.Services.Socket.Server;
using GG.Tests.Database;
using SteelSeries.GG.Logging;

namespace GG.Tests.Services;

public class ApplicationSettingsServiceTests
{
    /// <summary>
    /// Keeps each message together with its connection group so the tests can check what was
    /// broadcast. It still raises MessageSent, as the interface requires.
    /// </summary>
    private sealed class RecordingEventManager : IEventManagerService
    {
        public List<(EventMessage Message, ConnectionGroup Group)> Sent { get; } = [];

        public event EventHandler<EventMessageSentEventArgs>? MessageSent;

        public void SendMessage(EventMessage message, ConnectionGroup connectionGroup, Guid skipClient = default)
        {
            Sent.Add((message, connectionGroup));
            MessageSent?.Invoke(this, new EventMessageSentEventArgs(message));
        }
    }

    [Fact]
    public void DefaultsComeFromTheAttributesAndAChangeIsStoredAndAnnounced()
    {
        using var database = new TestDatabase();
        // Wraps Serilog's no-op logger, so the test writes no log output.
        var logger = new Logger(Serilog.Core.Logger.None);
        var repository = new ApplicationSettingsRepository(database.ScopeFactory);
        var events = new RecordingEventManager();
        var service = new ApplicationSettingsService(repository, events, logger);

        // No rows exist yet, so these three values are the defaults.
        Assert.False(service.GetBool("loadoutsEligible"));
        Assert.True(service.GetBool("autoDeployLoadouts"));
        Assert.Equal("system_default", service.GetString("locale"));

        // A row left by an older version, whose key is no longer a setting, is read past.
        repository.UpdateApplicationSetting(new ApplicationSetting { Key = "aRemovedSetting", Value = "x" });
        SettingChangedEventArgs? changed = null;
        service.SettingChanged += (_, e) => changed = e;
        service.Set("loadoutsEligible", true);

        // The event carries the value boxed, so true is compared as an object.
        Assert.Equal(("loadoutsEligible", (object)true), (changed!.Key, changed.Value));
        var (message, group) = Assert.Single(events.Sent);
        Assert.Equal(ConnectionGroup.All, group);
        // The serialized message fixes the wire format: the event name, then data holding the key
        // and the value.
        Assert.Equal("""{"event":"EVENT_APP_SETTING_CHANGED","data":{"key":"loadoutsEligible","value":true}}""",
            JsonSerializer.Serialize(message));
        // A second service on the same repository reads true, so Set wrote the value to the
        // database and not only to memory.
        Assert.True(new ApplicationSettingsService(repository, events, logger).GetBool("loadoutsEligible"));
    }

    [Fact]
    public void AValueOfTheWrongTypeIsRefusedAndNothingChanges()
    {
        using var database = new TestDatabase();
        var events = new RecordingEventManager();
        var service = new ApplicationSettingsService(new ApplicationSettingsRepository(database.ScopeFactory), events,
            new Logger(Serilog.Core.Logger.None));

        // A string given for a bool setting throws ArgumentException.
        Assert.Throws<ArgumentException>(() => service.Set("loadoutsEligible", "yes"));
        // The default is unchanged and no message was sent, so the type check runs before the
        // value is stored or broadcast.
        Assert.False(service.GetBool("loadoutsEligible"));
        Assert.Empty(events.Sent);
    }
}
