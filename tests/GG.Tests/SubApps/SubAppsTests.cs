/*
 * Runs end-to-end tests, each against its own SubAppsHost that is disposed afterwards. The tests
 * cover overlays shown through oldGG, the locale setting, scanned games, the performanceCoach
 * helper and its shortcut, and enabling and disabling sub-apps. Each test acts through the main
 * program's services or a sub-app's HTTP endpoint. Sub-app processes start and report back
 * asynchronously, so the tests wait for websocket events or poll with Eventually.
 */
using System.Net.Http.Json;
using GG.Models.AimTools.PerformanceCoach;
using GG.Models.Certificate;
using GG.Models.InputLib;
using GG.Services.AimTools.PerformanceCoach;
using GG.Services.AppScanner;
using GG.Services.ApplicationSettings;
using GG.Services.KeyboardShortcuts;
using GG.Services.Loadouts;
using GG.Services.Locales;
using GG.Services.SubApps;
using GG.Tests.Api;

namespace GG.Tests.SubApps;

/// <summary>
/// The main program with old GG and the engine as stand-ins on loopback, each test with a fresh install and data folder.
/// </summary>
public class SubAppsTests : IDisposable
{
    private readonly SubAppsHost _host = new();

    public void Dispose() => _host.Dispose();

    [Fact]
    public async Task LoadoutOverlaysAreRegisteredWithOldGGAndShownWithLocalizedText()
    {
        // Waiting for the overlays also waits for oldGG to start and register them; the three
        // names must come back in this order.
        var overlays = await _host.OldGGOverlays("quickset");
        Assert.Equal(["ggLoadoutDeployed", "ggLoadoutShortcutDeployed", "ggLoadoutAutoDeployed"],
            overlays.EnumerateArray().Select(overlay => overlay.GetProperty("name").GetString()));

        // The shortcut kind selects the ggLoadoutShortcutDeployed overlay, checked next.
        await _host.Get<ILoadoutsOverlayService>().ShowLoadoutDeployedOverlay("Racing", "shortcut");

        var shown = (await _host.OldGGOverlays("quickset")).EnumerateArray().Single(o => o.GetProperty("name").GetString() == "ggLoadoutShortcutDeployed");
        Assert.Equal(1, shown.GetProperty("shown").GetInt32());
        // Title and content come from the en_US texts, with Racing put in place of the
        // profile-name placeholder.
        Assert.Equal("Profile switched", shown.GetProperty("lastShown").GetProperty("title").GetString());
        Assert.Equal("Racing is now active", shown.GetProperty("lastShown").GetProperty("content").GetString());

        // With old GG not running, the show is refused before any request and logged.
        _host.Get<ISubAppsService>().DisableSubApp("oldGG");
        // Disabling stops the process asynchronously, so the test polls until it is gone.
        // Eventually needs a struct result, so bool? is used, with null meaning not yet.
        await SubAppsHost.Eventually(() => Task.FromResult(_host.Get<ISubAppsService>().IsSubAppRunning("oldGG") ? (bool?)null : true));
        await _host.Get<ILoadoutsOverlayService>().ShowLoadoutDeployedOverlay("Racing", "shortcut");
        // The log line names the product, the overlay and the reason.
        Assert.Contains("quickset: Could not show overlay ggLoadoutShortcutDeployed: Old GG is not running or unreachable.", _host.ReadLog());
    }

    [Fact]
    public async Task TheLocaleSettingIsSentOnChangeAndPicksTheTexts()
    {
        // The frontend socket is connected before the change so the locale event cannot be missed.
        using var frontend = await _host.Connect("frontend");
        var locales = _host.Get<ILocalesService>();

        _host.Get<IApplicationSettingsService>().Set("locale", "en_US");

        await frontend.Receive("EVENT_LOCALE_CHANGED");
        Assert.Equal("en_US", locales.GetLocale());
        Assert.Equal("#PROFILENAME# is now active", locales.GetLocalizedText("loadouts.overlays.loadoutSwitched.content"));
        // A key with no text comes back as the key itself.
        Assert.Equal("loadouts.overlays.missing", locales.GetLocalizedText("loadouts.overlays.missing"));
        // The first locale listed is the system default entry.
        var systemDefault = locales.GetAllLocales().First();
        Assert.Equal(("system_default", "System default"), (systemDefault.Iso, systemDefault.Language));
    }

    [Fact]
    public async Task ScannedGamesComeFromOldGGWhenItRunsAndFromApplicationsScannedEvents()
    {
        var scanner = _host.Get<IAppScannerService>();
        // The first list is the single game from the host's scanned-games file, read once oldGG is
        // running.
        await SubAppsHost.Eventually(() => Task.FromResult(scanner.GetScannedGames().SingleOrDefault()?.UniqueIdentifier == "game-1" ? (bool?)true : null));

        using var service = await _host.Connect("service");
        // An applications-scanned event from a service client replaces the list, so game-2 then
        // becomes the only game.
        await service.Send("EVENT_APPLICATIONS_SCANNED", new { applications = new[] { new { unique_identifier = "game-2", name = "Other Game" } } });

        await SubAppsHost.Eventually(() => Task.FromResult(scanner.GetScannedGames().SingleOrDefault()?.UniqueIdentifier == "game-2" ? (bool?)true : null));
    }

    [Fact]
    public async Task PerformanceCoachKeepsItsConfigRelaunchesItsHelperAndAnswersItsShortcut()
    {
        // The socket is connected and oldGG is ready before the config changes, so the helper's
        // starting event is seen.
        using var service = await _host.Connect("service");
        await _host.OldGGOverlays("quickset");
        var coach = _host.Get<IPerformanceCoachService>();

        // Enabling the coach starts its helper sub-app.
        coach.UpdateConfig(new PerformanceCoachConfig { Enabled = true, Shortcut = new ComboTrigger { HIDCode = 0x3A, Modifier = 1 } });

        Assert.Equal("performanceCoach", (await service.Receive("EVENT_SUB_APP_STARTING")).GetProperty("subAppName").GetString());
        var config = coach.GetConfig();
        Assert.True(config.Enabled);
        Assert.Equal(new ComboTrigger { HIDCode = 0x3A, Modifier = 1 }, config.Shortcut);
        // Enabling the coach also shows one performanceCoach overlay through oldGG.
        Assert.Equal(1, (await _host.OldGGOverlays("performanceCoach")).EnumerateArray().Single().GetProperty("shown").GetInt32());

        // The helper is gone; old GG says it is ready again: the helper is launched again.
        _host.Get<ISubAppsService>().DisableSubApp("performanceCoach");
        await service.Receive("EVENT_SUB_APP_SHUTDOWN");
        // The test sends oldGG's ready event itself, and the enabled helper is launched again in
        // response.
        await service.Send("EVENT_SUB_APP_READY", new { subAppName = "oldGG" });
        Assert.Equal("performanceCoach", (await service.Receive("EVENT_SUB_APP_STARTING")).GetProperty("subAppName").GetString());

        // The user presses the shortcut in old GG.
        (await _host.OldGG.PostAsync("/keyboardShortcuts/74/press", null)).EnsureSuccessStatusCode();
        await service.Receive("EVENT_PERFORMANCE_COACH_SHORTCUT_EXECUTED");

        var shortcuts = _host.Get<IKeyboardShortcutsService>();
        Assert.True(shortcuts.ResetById(74));
        // Resetting the shortcut leaves the coach's stored shortcut as an empty ComboTrigger.
        Assert.Equal(new ComboTrigger(), coach.GetConfig().Shortcut);

        // With old GG gone the shortcuts can't be reached: no shortcut, and a failed reset.
        _host.Get<ISubAppsService>().DisableSubApp("oldGG");
        await SubAppsHost.Eventually(() => Task.FromResult(_host.Get<ISubAppsService>().IsSubAppRunning("oldGG") ? (bool?)null : true));
        // Without oldGG, the lookup gives null and the reset returns false instead of throwing.
        Assert.Null(shortcuts.GetById(74));
        Assert.False(shortcuts.ResetById(74));
    }

    [Fact]
    public async Task EnablingASubAppStartsItsProcessAndItsExitIsSent()
    {
        using var frontend = await _host.Connect("frontend");
        var subApps = _host.Get<ISubAppsService>();
        // A fresh data folder starts with performanceCoach disabled.
        Assert.False(subApps.GetSubApp("performanceCoach").IsEnabled);

        subApps.EnableSubApp("performanceCoach", ["-mode", "performance-coach"]);

        Assert.Equal("performanceCoach", (await frontend.Receive("EVENT_SUB_APP_STARTING")).GetProperty("subAppName").GetString());
        Assert.True(subApps.IsSubAppRunning("performanceCoach"));
        Assert.True(subApps.GetSubApp("performanceCoach").IsEnabled);

        subApps.DisableSubApp("performanceCoach");

        Assert.Equal("performanceCoach", (await frontend.Receive("EVENT_SUB_APP_SHUTDOWN")).GetProperty("subAppName").GetString());
        Assert.False(subApps.IsSubAppRunning("performanceCoach"));
        Assert.False(subApps.GetSubApp("performanceCoach").IsEnabled);

        // An unknown sub-app; one whose program is not installed, unsigned or signed by another company is not started.
        Assert.Throws<KeyNotFoundException>(() => subApps.EnableSubApp("unknown", []));
        // No moments program exists in the install folder, which gives NotFound.
        subApps.EnableSubApp("moments", []);
        var launcher = Path.Combine(_host.InstallPath, "TelnoTix.Launcher.exe");
        // An unsigned copy overwrites the signed launcher that performanceCoach runs, which gives
        // Error.
        File.Copy(Path.Combine(_host.StandIns, "TelnoTix.Launcher.exe"), launcher, true);
        subApps.EnableSubApp("performanceCoach", []);
        // Signing the launcher with a certificate of another subject gives CertificateNotTrusted.
        CodeSigning.Sign(Path.Combine(_host.StandIns, "TelnoTix.Launcher.exe"), launcher, "CN=Other Company, C=DK");
        subApps.EnableSubApp("performanceCoach", []);
        Assert.False(subApps.IsSubAppRunning("moments") || subApps.IsSubAppRunning("performanceCoach"));
        var log = _host.ReadLog();
        Assert.Contains($"sub-app moments not started: {VerificationStatus.NotFound}", log);
        Assert.Contains($"sub-app performanceCoach not started: {VerificationStatus.Error}", log);
        Assert.Contains($"sub-app performanceCoach not started: {VerificationStatus.CertificateNotTrusted}", log);
    }
}
