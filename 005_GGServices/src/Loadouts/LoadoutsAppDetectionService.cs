/*
 * Tracks which scanned game is in the foreground and drives loadout deployment when it changes.
 * After Initialize subscribes to the event manager, applications-scanned messages replace the
 * detected-game list as a whole, and foreground-change messages are matched against that list. A
 * match updates the running-game uid, sends a played-today analytics event at most once per UTC
 * day, and then either notifies the loadouts service or has it auto-deploy a loadout. The shared
 * state is the game snapshot, the per-game tracking times and the running uid, each guarded by a
 * lock or by atomic access. Dispose unsubscribes only if Initialize ran.
 */
using System.Buffers;
using GG.Models.AnalyticsEvents;
using GG.Models.ApplicationScanning;
using GG.Models.Loadouts;
using GG.Models.WebSocket.Events;
using GG.Services.Analytics;
using GG.Services.EventManager;
using GG.Services.Utilities;

namespace GG.Services.Loadouts;

public class LoadoutsAppDetectionService : ILoadoutsAppDetectionService, IDisposable
{
    /// <summary>
    /// One scanned application's fields: used to match foreground paths and to fill analytics and
    /// app-change data.
    /// </summary>
    internal sealed record DetectedGame(
        string         Uid,
        string         Path,
        string         Dir,
        string         Name,
        ScannerType    StorefrontId
    );

    private readonly IEventManagerService   _eventManagerService;
    private readonly ILoadoutsService       _loadoutsService;
    private readonly IAnalyticsService       _analyticsService;
    private readonly SteelSeries.GG.Logging.ILogger       _logger;

    private bool   _registered;
    private bool   _disposed;
    private readonly Lock _gamesLock       = new();
    private readonly Lock _trackedGamesLock = new();

    /// <summary>
    /// Never mutated after being published: each scan builds a new list and swaps the reference, so
    /// readers may iterate a snapshot outside the lock.
    /// </summary>
    internal IReadOnlyList<DetectedGame> _games = [];

    /// <summary>
    /// Game uid mapped to the UTC time of its last played-today event; guarded by
    /// _trackedGamesLock.
    /// </summary>
    internal readonly Dictionary<string, DateTimeOffset> _trackedGames = new();

    /// <summary>
    /// Uid of the game matched at the last foreground change, or empty when the foreground app
    /// matched no game; written with Interlocked.Exchange and read with Volatile.Read.
    /// </summary>
    internal string _runningGame = string.Empty;

    public LoadoutsAppDetectionService(
        IEventManagerService   eventManagerService,
        ILoadoutsService       loadoutsService,
        IAnalyticsService      analyticsService,
        SteelSeries.GG.Logging.ILogger        logger)
    {
        _eventManagerService  = eventManagerService  ?? throw new ArgumentNullException(nameof(eventManagerService));
        _loadoutsService      = loadoutsService      ?? throw new ArgumentNullException(nameof(loadoutsService));
        _analyticsService       = analyticsService       ?? throw new ArgumentNullException(nameof(analyticsService));
        _logger               = logger               ?? throw new ArgumentNullException(nameof(logger));
    }

    public string GetRunningGame() => Volatile.Read(ref _runningGame);

    /// <summary>
    /// Messages are handled only after this subscription; Dispose uses _registered to know whether
    /// to unsubscribe.
    /// </summary>
    public void Initialize()
    {
        _eventManagerService.MessageSent += HandleMessageSentEvent;
        _registered = true;
    }
    /// <summary>
    /// Dispatches on event name and ignores all others; any exception from payload conversion or a
    /// handler is logged here rather than propagated to the event raiser.
    /// </summary>
    private void HandleMessageSentEvent(object? sender, EventMessageSentEventArgs eventArgs)
    {
        try
        {
            var eventName    = eventArgs.Message.Event;
            var eventPayload = eventArgs.Message.Data;

            if (eventName == ApplicationsScannedMessage.s_applicationsScanned)
            {
                ApplicationsScannedEventHandler(
                    eventPayload.ToEventData<ApplicationsScannedMessage.ApplicationsScannedData>()
                );
            }
            else if (eventName == ForegroundAppChangeMessage.s_foregroundAppChange)
            {
                ApplicationSwitchEventHandler(
                    eventPayload.ToEventData<ForegroundAppChangeMessage.ForegroundAppChangeData>()
                );
            }
        }
        catch (Exception e)
        {
            _logger.Error($"error handling message sent event {eventArgs.Message.Event}: {e}");
        }
    }

    private void ApplicationsScannedEventHandler(ApplicationsScannedMessage.ApplicationsScannedData? data)
    {
        // Null means the payload could not be converted to scan data.
        if (data is null)
        {
            _logger.Error("Failed converting applications scanned data");
            return;
        }

        lock (_gamesLock)
        {
            // A new collection replaces the old one, so a caller that already took the previous
            // list from GetGames keeps an unchanged list.
            _games = [
                .. data.Applications.Select(app =>
                    new DetectedGame(
                        Uid:         app.UniqueIdentifier,
                        Path:        app.ExecutablePath,
                        Dir:         app.Directory,
                        Name:        app.Name,
                        StorefrontId: app.ScannerId
                    )
                )
            ];
        }
    }

    private void ApplicationSwitchEventHandler(ForegroundAppChangeMessage.ForegroundAppChangeData? data)
    {
        if (data is null)
        {
            _logger.Error("Failed converting application change data");
            return;
        }

        // The incoming path is sanitized so it can be compared with the scanned paths and
        // directories.
        var sanitizedPath = DBApplicationPathSanitizer.Sanitize(data.Path);

        string       gameUid     = string.Empty;
        string       gameName    = string.Empty;
        ScannerType  gameStorefrontId   = ScannerType.NoScanner;

        // First match in scan order wins; a game matches on an exact path or when the path starts
        // with its directory (ordinal, case-sensitive), e.g. Dir "C:/Games/X" matches
        // "C:/Games/X/bin/x.exe".
        var game = GetGames().FirstOrDefault(g =>
            g.Path == sanitizedPath || sanitizedPath.StartsWith(g.Dir, StringComparison.Ordinal)
        );

        if (game is not null)
        {
            gameUid     = game.Uid;
            gameName    = game.Name;
            gameStorefrontId = game.StorefrontId;

            // Analytics run only for recognized games, before any loadout work.
            TrackGamePlayedOncePerDay(game);
        }

        // Exchange publishes the new uid and returns the previous one in one step, so the
        // comparison below uses the value this change replaced.
        var oldGame        = Interlocked.Exchange(ref _runningGame, gameUid);

        var appChangeData  = new AppChangeData
        {
            Path            = data.Path,
            Pid             = data.Pid,
            Hwnd            = data.Hwnd,
            GameName        = gameName,
            GameUid         = gameUid,
            GameStorefrontId = gameStorefrontId
        };

        // Legacy mode skips auto-deploy entirely and sends the matched loadout's configs on every
        // change, even when the game is unchanged.
        if (_loadoutsService.IsLegacyMode())
        {
            HandleLegacyMode(gameUid, appChangeData);
            return;
        }

        // No deployment when the uid did not change (e.g. moving between two non-game apps, both
        // empty) or when auto-deploy is off; the change is still reported.
        if (oldGame == gameUid || !_loadoutsService.IsAutoDeployOn())
        {
            _loadoutsService.NotifyAppChangeWithoutConfigs(appChangeData);
            return;
        }

        Loadout? loadout;
        // A lookup failure falls back to a plain notification so the change is still reported.
        try
        {
            loadout = FindLoadoutToDeploy(gameUid, oldGame);
        }
        catch (Exception e)
        {
            _logger.Error($"error finding loadout to deploy for app change: {e}");
            _loadoutsService.NotifyAppChangeWithoutConfigs(appChangeData);
            return;
        }

        if (loadout is null)
        {
            _loadoutsService.NotifyAppChangeWithoutConfigs(appChangeData);
            return;
        }

        // Deployment errors are only logged; unlike the lookup failure, no fallback notification
        // is sent.
        try
        {
           _loadoutsService.AutoDeployLoadout(loadout, appChangeData);
        }
        catch (Exception e)
        {
            _logger.Error($"error auto deploying loadout {loadout.Id}: {e}");
        }
    }

    /// <summary>
    /// Prefers the new game's own loadout; otherwise reverts to the default only when leaving a
    /// game that had a loadout. Example: leaving game A (with loadout L) for an app without one,
    /// while L is active and the default is D, returns D; if D is already active, or A had no
    /// loadout, returns null and the current loadout stays.
    /// </summary>
    private Loadout? FindLoadoutToDeploy(string newGame, string oldGame)
    {
        var loadout = _loadoutsService.GetLoadoutForGame(newGame);
        if (loadout is not null) return loadout;

        var oldLoadout = _loadoutsService.GetLoadoutForGame(oldGame);
        if (oldLoadout is null) return null;

        var activeLoadout   = _loadoutsService.GetActiveLoadout();
        var defaultLoadout  = _loadoutsService.GetDefaultLoadout();

        if (defaultLoadout is null || activeLoadout.Id == defaultLoadout.Id) return null;

        return defaultLoadout;
    }

    private IReadOnlyList<DetectedGame> GetGames()
    {
        // Taking the lock ensures the most recently published list reference is read.
        lock (_gamesLock)
        {
            return _games;
        }
    }

    private void HandleLegacyMode(string game, AppChangeData appChange)
    {
        // Starts empty so a failed or missing lookup still sends a notification, just with no
        // configs.
        IReadOnlyList<LoadoutsConfig> configs = [];

        try
        {
            var loadout = _loadoutsService.GetLoadoutForGame(game);
            if (loadout is not null) configs = loadout.Configs;
        }
        catch (Exception e)
        {
            _logger.Error($"Failed getting loadout for game for legacy user: {e}");
        }

        _loadoutsService.NotifyAppChange(appChange, configs);
    }

    /// <summary>
    /// Limits analytics to one event per game per UTC calendar day. Example: tracked at 23:50 UTC,
    /// then again at 00:10 UTC the next day: startOfToday is that midnight, 23:50 is earlier, so it
    /// tracks again.
    /// </summary>
    private void TrackGamePlayedOncePerDay(DetectedGame game)
    {
        var utcNow       = DateTimeOffset.UtcNow;
        // Midnight of the current UTC day, the cut-off for "already tracked today".
        var startOfToday = new DateTimeOffset(utcNow.UtcDateTime.Date, TimeSpan.Zero);

        lock (_trackedGamesLock)
        {
            if (_trackedGames.TryGetValue(game.Uid, out var lastTrackedTime) && lastTrackedTime >= startOfToday)
                return;

            _trackedGames[game.Uid] = utcNow;
        }

        // Track runs after the lock is released, so the analytics call does not block other
        // tracking.
        _analyticsService.Track(new GamePlayedTodayEvent(game.Name, game.Uid, game.StorefrontId));
    }

    /// <summary>
    /// Repeated calls return early; the handler is removed only if Initialize added it.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (_disposed) return;

        if (_registered)
        {
            _eventManagerService.MessageSent -= HandleMessageSentEvent;
            _registered = false;
        }

        _disposed = true;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
