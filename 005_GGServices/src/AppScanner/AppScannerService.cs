/*
 * Keeps one in-memory list of scanned games, which two sources replace. The first is an
 * applications-scanned message seen on the event manager's sent-message stream. The second is an
 * HTTP poll of the old GG sub-app, run each time that sub-app reports it has started running. Both
 * writers and the reader take the same lock, and whichever source stores last wins because nothing
 * merges the two lists. On either path, a failure is logged and the previously stored list stays.
 */
using System.Net.Http.Json;

using GG.Models.ApplicationScanning;
using GG.Models.WebSocket.Events;
using GG.Services.EventManager;
using GG.Services.HttpClients;
using GG.Services.SubApps;
using GG.Services.Utilities;

using SteelSeries.GG.Logging;

namespace GG.Services.AppScanner;

public class AppScannerService : IAppScannerService
{
    private readonly IHttpClientRepository _httpClientRepository;
    private readonly ILogger _logger;
    private readonly Lock _scannedGamesLock = new();
    /// <summary>
    /// Starts as an empty list, so GetScannedGames returns empty rather than null before any scan
    /// arrives; writers swap in a new list and never modify this one.
    /// </summary>
    private IReadOnlyList<CondensedLibraryGame> _scannedGames = [];

    public AppScannerService(
        IEventManagerService eventManagerService,
        IOldGGStateProvider oldGGStateProvider,
        IHttpClientRepository httpClientRepository,
        ILogger logger)
    {
        ArgumentNullException.ThrowIfNull(eventManagerService);
        ArgumentNullException.ThrowIfNull(oldGGStateProvider);

        _httpClientRepository = httpClientRepository ?? throw new ArgumentNullException(nameof(httpClientRepository));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // Neither subscription is removed, so both handlers stay attached for as long as the event
        // sources live.
        eventManagerService.MessageSent += HandleMessageSentEvent;
        oldGGStateProvider.OldGGRunningStateChanged += OnOldGGRunningStateChanged;
    }

    public IReadOnlyList<CondensedLibraryGame> GetScannedGames()
    {
        using (_scannedGamesLock.EnterScope())
        {
            // The lock only makes the reference read consistent; the caller gets the stored list
            // itself, the same object a later writer replaces.
            return _scannedGames;
        }
    }

    void HandleMessageSentEvent(object? sender, EventMessageSentEventArgs eventArgs)
    {
        try
        {
            // Every sent message passes through this handler; only applications-scanned events are
            // parsed and all others are ignored.
            if (eventArgs.Message.Event == ApplicationsScannedMessage.s_applicationsScanned)
            {
                ApplicationsScannedEventHandler(WebSocketParsing.ToEventData<ApplicationsScannedMessage.ApplicationsScannedData>(eventArgs.Message.Data));
            }
        }
        catch (Exception exception)
        {
            // A parse failure or handler exception is logged here instead of leaving this handler.
            _logger.Error($"error handling message sent event {eventArgs.Message.Event}: {exception}");
        }
    }

    /// <summary>
    /// Event handlers must return void, hence async void; PollScannedGamesAsync catches every
    /// exception inside its own try, so nothing escapes this method unobserved.
    /// </summary>
    private async void OnOldGGRunningStateChanged(object? sender, OldGGRunningStateChangedEventArgs eventArgs)
    {
        if (eventArgs.IsRunning)
        {
            // Only a change to running triggers a poll; when the sub-app stops, the last stored
            // list is kept.
            await PollScannedGamesAsync().ConfigureAwait(false);
        }
    }

    internal async Task PollScannedGamesAsync()
    {
        try
        {
            // A missing client becomes an exception so that the catch below logs it like any other
            // poll failure.
            IGGHttpClient httpClient = _httpClientRepository.Resolve(Constants.SubApps.OLD_GG)
                ?? throw new InvalidOperationException("old GG http client is not available");

            HttpResponseMessage response = await httpClient.GetAsync(
                new Uri(Constants.OldGGEndpoints.SCANNED_GAMES_URI, UriKind.Relative)).ConfigureAwait(false);
            // A non-success status throws here, so the catch logs it and the old list is kept.
            response.EnsureSuccessStatusCode();

            ScannedGamesResponseV1? body = await response.Content.ReadFromJsonAsync<ScannedGamesResponseV1>()
                .ConfigureAwait(false);
            // A body that is the JSON literal null deserializes to null; the old list is kept.
            if (body is null)
            {
                _logger.Error("old GG returned no scanned games body");
                return;
            }

            using (_scannedGamesLock.EnterScope())
            {
                _scannedGames = body.ScannedGames;
            }
        }
        catch (Exception exception)
        {
            _logger.Error($"error polling old GG for scanned games: {exception}");
        }
    }

    private void ApplicationsScannedEventHandler(ApplicationsScannedMessage.ApplicationsScannedData? applicationsScannedData)
    {
        if (applicationsScannedData is null)
        {
            _logger.Error("Failed converting applications scanned data");
            return;
        }

        using (_scannedGamesLock.EnterScope())
        {
            // Because of the null check above, a failed conversion never clears the stored list.
            _scannedGames = applicationsScannedData.Applications;
        }
    }
}
