/*
 * Tests loadouts (profiles) through the running program. LoadoutsTests uses SubAppsHost, which has
 * old GG and engine endpoints. Each test turns settings on through IApplicationSettingsService and
 * makes profiles and slot mappings through ILoadoutsService. It then sends events from websocket
 * clients or HTTP presses to old GG, and checks the resulting
 * EVENT_FOREGROUND_APP_OR_LOADOUT_CHANGE messages, old GG overlays and analytics.
 * LoadoutsStartTests starts the program three times on one data folder with WebApplicationFactory,
 * recording every bus message through a wrapped EventManagerService. It also checks, with ApiHost,
 * that a sub-app ready event resends the active profile.
 */
using System.Net.Http.Json;
using System.Net.WebSockets;
using System.Text.Json;
using GG.Models.Loadouts;
using GG.Services.ApplicationSettings;
using GG.Services.EventManager;
using GG.Services.Loadouts;
using GG.Services.Socket.Server;
using GG.Tests.Api;
using GG.Tests.SubApps;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;

namespace GG.Tests.Loadouts;

/// <summary>
/// The loadouts jobs through the main program with the old GG and engine stand-ins: events from websocket clients
/// and from old GG; the profiles and slot mappings that no route makes are set up through the program's services.
/// </summary>
public class LoadoutsTests : IDisposable
{
    /// <summary>
    /// One event carries both profile switches and foreground app changes, so tests pick out the
    /// one they want with ReceiveChange.
    /// </summary>
    private const string ChangeEvent = "EVENT_FOREGROUND_APP_OR_LOADOUT_CHANGE";
    /// <summary>
    /// xUnit makes a new class instance for each test, so each test gets its own host, disposed in
    /// Dispose.
    /// </summary>
    private readonly SubAppsHost _host = new();

    public void Dispose() => _host.Dispose();

    /// <summary>
    /// Loadouts eligible and profiles on: the Desktop profile is made and deployed.
    /// </summary>
    private ILoadoutsService EnableProfiles()
    {
        // Eligibility is set before EnableProfiles is called.
        _host.Get<IApplicationSettingsService>().Set("loadoutsEligible", true);
        var loadouts = _host.Get<ILoadoutsService>();
        loadouts.EnableProfiles();
        return loadouts;
    }

    /// <summary>
    /// The next profile or app change that matches, skipping the others (such as old GG's ready re-send).
    /// </summary>
    private static async Task<JsonElement> ReceiveChange(WebSocket socket, Func<JsonElement, bool> match)
    {
        // Changes that do not match are read and dropped, so they cannot be asserted on
        // afterwards.
        while (true)
        {
            var change = await socket.Receive(ChangeEvent);
            if (match(change))
                return change;
        }
    }

    /// <summary>
    /// Polls old GG's quickset overlays until the named one has been shown exactly that many times.
    /// Returning null keeps Eventually polling, and Single requires the overlay to be listed
    /// exactly once.
    /// </summary>
    private async Task<JsonElement> ShownOverlay(string name, int times) => await SubAppsHost.Eventually(async () =>
    {
        var overlay = (await _host.OldGGOverlays("quickset")).EnumerateArray().Single(o => o.GetProperty("name").GetString() == name);
        return overlay.GetProperty("shown").GetInt32() == times ? overlay : (JsonElement?)null;
    });

    [Fact]
    public async Task ASlotShortcutOrSubAppActionSwitchesToTheProfileMappedToItsSlot()
    {
        var loadouts = EnableProfiles();
        // AddNewCustomLoadout returns the new profile's id. Racing is mapped to slot 2 and Work to
        // slot 1, and slots 4 and 5 stay unmapped.
        loadouts.UpdateShortcutMapping(2, loadouts.AddNewCustomLoadout("Racing", "racing"));
        loadouts.UpdateShortcutMapping(1, loadouts.AddNewCustomLoadout("Work", "work"));
        await _host.OldGGOverlays("quickset");
        using var frontend = await _host.Connect("frontend");

        // The user presses shortcut 72 (slot 4, unmapped: nothing changes), then 70 (slot 2) in old GG.
        (await _host.OldGG.PostAsync("/keyboardShortcuts/72/press", null)).EnsureSuccessStatusCode();
        (await _host.OldGG.PostAsync("/keyboardShortcuts/70/press", null)).EnsureSuccessStatusCode();

        // Desktop changes are skipped, because EnableProfiles has already deployed Desktop and
        // that change may still be arriving.
        var change = await ReceiveChange(frontend, c => c.GetProperty("profileName").GetString() != "Desktop");
        // A shortcut switch is saved to flash. The foreground auto-deploys in the next test are
        // not.
        Assert.Equal(("Racing", "Custom", true, true), (change.GetProperty("profileName").GetString(), change.GetProperty("profileType").GetString(),
            change.GetProperty("hasLoadoutChange").GetBoolean(), change.GetProperty("saveToFlash").GetBoolean()));
        Assert.Equal("Racing", loadouts.GetActiveLoadout()!.Name);
        // A count of 1 after both presses means only the slot-2 switch showed the overlay.
        var overlay = await ShownOverlay("ggLoadoutShortcutDeployed", 1);
        Assert.Equal(("Profile switched", "Racing is now active"), (overlay.GetProperty("lastShown").GetProperty("title").GetString(),
            overlay.GetProperty("lastShown").GetProperty("content").GetString()));

        // A sub-app action for slot 5 (unmapped), then for slot 1.
        using var service = await _host.Connect("service");
        // The slot-5 action goes first. The next change received must be Work, which shows the
        // unmapped slot sent no change.
        foreach (var id in new[] { LoadoutsConstants.SubAppActionIdShortcut5, LoadoutsConstants.SubAppActionIdShortcut1 })
            await service.Send("EVENT_SUB_APP_ACTIONS_DATA_CHANGED", new { subAppName = "oldGG", actionName = "loadoutShortcut", id, value = true });

        change = await ReceiveChange(frontend, _ => true);
        Assert.Equal(("Work", true), (change.GetProperty("profileName").GetString(), change.GetProperty("saveToFlash").GetBoolean()));
        await ShownOverlay("ggLoadoutShortcutDeployed", 2);
    }

    [Fact]
    public async Task AForegroundGameDeploysItsProfileWhenAutoDeployIsOn()
    {
        var loadouts = EnableProfiles();
        // The game profile is keyed by the unique id "game-1", which the scan event below links to
        // the game's directory.
        loadouts.AddNewGameLoadout("game-1", "Example Game");
        await _host.OldGGOverlays("quickset");
        using var service = await _host.Connect("service");
        using var frontend = await _host.Connect("frontend");
        await service.Send("EVENT_APPLICATIONS_SCANNED", new
        {
            applications = new[] { new { unique_identifier = "game-1", name = "Example Game", directory = "/games/example/", exe_path = "/games/example/game.exe" } }
        });

        // Sends a foreground change and waits for the change whose path equals the one sent,
        // skipping any earlier ones.
        async Task<JsonElement> Foreground(string path)
        {
            await service.Send("EVENT_FOREGROUND_APP_CHANGE", new { path, pid = 10u, hwnd = 20u });
            return await ReceiveChange(frontend, c => c.GetProperty("foregroundAppChangeData").GetProperty("path").GetString() == path);
        }
        static (string?, bool, bool) Summary(JsonElement change) => (change.GetProperty("profileName").GetString(),
            change.GetProperty("hasLoadoutChange").GetBoolean(), change.GetProperty("saveToFlash").GetBoolean());

        // A file under the game's folder (the path is matched lower-cased, without spaces); leaving the game goes back
        // to Desktop; coming back deploys the game's profile again.
        Assert.Equal(("Example Game", true, false), Summary(await Foreground("/games/example/bin/My Game.exe")));
        // The first auto-deploy shows ggLoadoutAutoDeployed once.
        await ShownOverlay("ggLoadoutAutoDeployed", 1);
        Assert.Equal(("Desktop", true, false), Summary(await Foreground("/usr/bin/editor")));
        Assert.Equal(("Example Game", true, false), Summary(await Foreground("/games/example/game.exe")));

        // The game played today is tracked once.
        static bool GamePlayed(JsonElement e) => e.GetProperty("event").GetString() == "Game Played Today";
        // Polls old GG's analytics record until a Game Played Today event appears.
        var tracked = await SubAppsHost.Eventually(async () =>
        {
            var events = await _host.OldGG.GetFromJsonAsync<JsonElement>("/analytics/track");
            return events.EnumerateArray().Any(GamePlayed) ? events : (JsonElement?)null;
        });
        // Only one such event exists, even though the game came to the foreground twice.
        var played = Assert.Single(tracked.EnumerateArray(), GamePlayed);
        Assert.Equal("game-1", played.GetProperty("properties").GetProperty("game_unique_id").GetString());

        // Auto-deploy off: only the app changes.
        _host.Get<IApplicationSettingsService>().Set("autoDeployLoadouts", false);
        // With auto-deploy off, the change carries an empty profile name and no loadout change,
        // and Example Game stays active.
        Assert.Equal(("", false, false), Summary(await Foreground("/usr/bin/editor")));
        Assert.Equal("Example Game", loadouts.GetActiveLoadout()!.Name);
    }

    [Fact]
    public async Task AnEligibleDeviceConnectedMakesLoadoutsEligibleAndCreatesTheDesktopProfile()
    {
        // Profiles are turned on but loadoutsEligible is not set, so eligibility has to come from
        // the device connected below.
        _host.Get<IApplicationSettingsService>().Set("quicksetProfilesEnabled", true);
        var loadouts = _host.Get<ILoadoutsService>();
        // A device's engine config, kept in the cache until there is a Desktop profile.
        loadouts.AddConfigToActiveLoadout(new LoadoutsConfig { ConfigType = "engine", ConfigMetadata = "366", ConfigId = "config-1" }, true);
        // No Desktop profile exists yet, so the config can only wait in the cache.
        Assert.Null(loadouts.GetDefaultLoadout());
        using var frontend = await _host.Connect("frontend");
        using var service = await _host.Connect("service");

        // Waits until the engine answers a config request, which shows it is up before the device
        // event arrives.
        await SubAppsHost.Eventually(async () => (await _host.Engine.GetAsync("/v1/loadouts/none/configs")).IsSuccessStatusCode ? true : (bool?)null);

        // Id 366 matches the ConfigMetadata of the cached config.
        await service.Send("deviceConnected", new { id = 366 });

        // These messages are received in this order: status, keystore key, Desktop created, then
        // the deployed change saved to flash.
        var status = await frontend.Receive("EVENT_LOADOUTS_STATUS_CHANGE_V1");
        Assert.True(status.GetProperty("active").GetBoolean() && status.GetProperty("profiles_enabled").GetBoolean());
        var key = await frontend.Receive("EVENT_APP_KEYSTORE_CHANGED");
        Assert.Equal(("loadoutsMouseEligible", "true"), (key.GetProperty("key").GetString(), key.GetProperty("value").GetString()));
        await frontend.Receive("EVENT_DEFAULT_LOADOUT_CREATED");
        var change = await ReceiveChange(frontend, c => c.GetProperty("saveToFlash").GetBoolean());

        // Desktop, deployed, holds the engine's copy of the cached config, made for it through the engine.
        var desktop = loadouts.GetDefaultLoadout()!;
        var created = await _host.Engine.GetFromJsonAsync<JsonElement>($"/v1/loadouts/{desktop.Id}/configs");
        var config = Assert.Single(desktop.Configs);
        // Desktop's single config id is the one the engine holds for Desktop.
        Assert.Equal(config.ConfigId, Assert.Single(created.GetProperty("configIds").EnumerateArray()).GetString());
        Assert.Equal(("Desktop", config.ConfigId), (change.GetProperty("profileName").GetString(),
            Assert.Single(change.GetProperty("configs").EnumerateArray()).GetProperty("config_id").GetString()));
    }
}

/// <summary>
/// The start of the main program on one data folder, and a client's sub-app ready event, without the stand-ins.
/// </summary>
public class LoadoutsStartTests
{
    [Fact]
    public void WithProfilesOnTheStartCreatesTheDesktopProfileOnceAndDeploysIt()
    {
        // The one folder is shared by all three starts, so the settings and profiles written in
        // one start are what the next start reads.
        var folder = Directory.CreateTempSubdirectory("gg-loadouts-").FullName;
        try
        {
            // The first start has loadouts off (legacy mode): no profile. Then they are turned on.
            using (var program = Start(folder, []))
            {
                // Loadouts are off, so the first start makes no profile. The settings are then
                // turned on for the next start.
                Assert.Empty(program.Services.GetRequiredService<ILoadoutsService>().GetLoadouts(false));
                program.Services.GetRequiredService<IApplicationSettingsService>().Set("loadoutsEligible", true);
                program.Services.GetRequiredService<IApplicationSettingsService>().Set("quicksetProfilesEnabled", true);
            }

            var sent = new List<(string Event, JsonElement Data)>();
            // The second start creates Desktop and deploys it. Recording begins before start-up,
            // so those messages are captured.
            using (var program = Start(folder, sent))
            {
                Assert.Equal("Desktop", Assert.Single(program.Services.GetRequiredService<ILoadoutsService>().GetLoadouts(false)).Name);
                // Of the messages whose name contains LOADOUT, exactly these two were sent, in
                // this order.
                Assert.Equal(["EVENT_DEFAULT_LOADOUT_CREATED", "EVENT_FOREGROUND_APP_OR_LOADOUT_CHANGE"],
                    sent.Select(m => m.Event).Where(e => e.Contains("LOADOUT")));
                var change = sent.Single(m => m.Event == "EVENT_FOREGROUND_APP_OR_LOADOUT_CHANGE").Data;
                Assert.Equal(("Desktop", "Default", true), (change.GetProperty("profileName").GetString(),
                    change.GetProperty("profileType").GetString(), change.GetProperty("saveToFlash").GetBoolean()));
            }

            // The list is reused for the third start, so it is emptied first.
            sent.Clear();
            // Desktop already exists, so the third start creates nothing and keeps Desktop active.
            using (var program = Start(folder, sent))
            {
                var loadouts = program.Services.GetRequiredService<ILoadoutsService>();
                Assert.Equal("Desktop", Assert.Single(loadouts.GetLoadouts(false)).Name);
                Assert.Equal("Desktop", loadouts.GetActiveLoadout()!.Name);
                Assert.DoesNotContain(sent, m => m.Event == "EVENT_DEFAULT_LOADOUT_CREATED");
            }
        }
        finally
        {
            // Pooled SQLite connections can keep the database file open. Clearing the pools lets
            // the folder be deleted.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// The program in the test host on the folder, recording what it sends on its bus from the start on.
    /// </summary>
    private static WebApplicationFactory<Program> Start(string folder, List<(string, JsonElement)> sent)
    {
        // The install folder holds a manifest with no modules.
        var installPath = Directory.CreateDirectory(Path.Combine(folder, "install")).FullName;
        File.WriteAllText(Path.Combine(installPath, "device-modules.json"), """{"manifestVersion":"1","modules":[]}""");
        var program = new WebApplicationFactory<Program>().WithWebHostBuilder(builder => builder
            .UseSetting("InstallPath", installPath)
            .UseSetting("DataPath", Path.Combine(folder, "data"))
            .ConfigureTestServices(services => services.AddSingleton<IEventManagerService>(provider =>
            {
                // The program's event manager registration is replaced by a real
                // EventManagerService that also reports each message it sends.
                var eventManager = new EventManagerService(provider.GetRequiredService<IWebSocketConnectionManager>());
                eventManager.MessageSent += (_, e) =>
                {
                    // The lock is there because messages can be sent from more than one thread.
                    // SerializeToElement keeps a copy of each message's data.
                    lock (sent)
                        sent.Add((e.Message.Event, JsonSerializer.SerializeToElement(e.Message.Data)));
                };
                return eventManager;
            })));
        // Reading Services starts the host, so start-up messages are recorded before Start
        // returns.
        _ = program.Services;
        return program;
    }

    [Fact]
    public async Task ASubAppReadyEventResendsTheActiveProfileWithoutSavingToFlash()
    {
        using var host = new ApiHost();
        host.Services.GetRequiredService<IApplicationSettingsService>().Set("loadoutsEligible", true);
        var loadouts = host.Services.GetRequiredService<ILoadoutsService>();
        loadouts.EnableProfiles();
        // Racing is deployed by hand, so it is the active profile before the clients connect.
        loadouts.ManualDeployLoadout(Guid.Parse(loadouts.AddNewCustomLoadout("Racing", "racing")));
        var (service, frontend) = await host.ConnectClients();

        // The engine reports itself ready.
        await service.Send("EVENT_SUB_APP_READY", new { subAppName = "engine" });

        var change = await frontend.Receive("EVENT_FOREGROUND_APP_OR_LOADOUT_CHANGE");
        // The active profile is resent as a loadout change, but without saving to flash.
        Assert.Equal(("Racing", true, false), (change.GetProperty("profileName").GetString(),
            change.GetProperty("hasLoadoutChange").GetBoolean(), change.GetProperty("saveToFlash").GetBoolean()));
    }
}
