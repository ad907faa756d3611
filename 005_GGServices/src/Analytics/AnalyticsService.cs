/*
 * Sends analytics events in two ways. Track hands the event to the old GG sub-app over its
 * registered HTTP client without waiting, and any failure there ends in a warning instead of
 * reaching the caller. TrackWithoutGG goes through a Segment client that is built on first use
 * from the configured anonymous write key and endpoint. Shutdown flushes that client only if it
 * was ever built.
 */
using System;
using System.Net.Http.Json;
using System.Threading.Tasks;
using GG.Models.AnalyticsEvents;
using GG.Services.ApplicationConfiguration;
using GG.Services.HttpClients;
using SteelSeries.GG.Logging;

namespace GG.Services.Analytics
{
    /// <summary>
    /// Tracks events through old GG's analytics route, or straight to the analytics sink without it.
    /// </summary>
    public class AnalyticsService : IAnalyticsService
    {
        private readonly IHttpClientRepository _httpClientRepository;
        private readonly ILogger _logger;
        /// <summary>
        /// Built lazily, so nothing is created when only Track is used; Shutdown checks
        /// IsValueCreated to keep it that way.
        /// </summary>
        private readonly Lazy<ISegmentAnalyticsClient> _segmentClient;

        public AnalyticsService(
            IHttpClientRepository httpClientRepository,
            ISegmentAnalyticsClientFactory segmentAnalyticsClientFactory,
            IApplicationConfigurationService applicationConfigurationService,
            ILogger logger)
        {
            _httpClientRepository = httpClientRepository ?? throw new ArgumentNullException(nameof(httpClientRepository));
            ArgumentNullException.ThrowIfNull(segmentAnalyticsClientFactory);
            ArgumentNullException.ThrowIfNull(applicationConfigurationService);
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _segmentClient = new Lazy<ISegmentAnalyticsClient>(() => segmentAnalyticsClientFactory.Create(
                applicationConfigurationService.AnonymousAnalyticsWriteKey,
                applicationConfigurationService.AnonymousAnalyticsEndpoint,
                null,
                null));
        }

        /// <summary>
        /// Posted in the background as {"event", "properties"}; a failure is logged.
        /// </summary>
        public void Track(AnalyticsEvent analyticsEvent)
        {
            // Not awaited: Track returns at once, and PostToOldGGAsync catches its own exceptions,
            // so the discarded task doesn't fault.
            _ = PostToOldGGAsync(analyticsEvent);
        }

        public void TrackWithoutGG(AnalyticsEvent analyticsEvent)
        {
            _segmentClient.Value.Track(analyticsEvent.Event, analyticsEvent.Properties);
        }

        public void Shutdown()
        {
            if (_segmentClient.IsValueCreated)
            {
                _segmentClient.Value.Flush();
            }
        }

        private async Task PostToOldGGAsync(AnalyticsEvent analyticsEvent)
        {
            try
            {
                // Resolved on each call and inside the try, so an unregistered client becomes a
                // logged warning instead of an exception.
                var client = _httpClientRepository.Resolve(Constants.SubApps.OLD_GG)
                             ?? throw new InvalidOperationException("old GG http client is not registered");
                // The relative URI is resolved against the client's base address; the anonymous
                // object uses @event because event is a C# keyword, which gives {"event": ...,
                // "properties": ...}.
                using var response = await client.PostAsync(
                    new Uri(Constants.OldGGEndpoints.ANALYTICS_TRACK_URI, UriKind.Relative),
                    JsonContent.Create(new { @event = analyticsEvent.Event, properties = analyticsEvent.Properties })).ConfigureAwait(false);
                // Turns a non-success status into an exception, so that it reaches the warning
                // below.
                response.EnsureSuccessStatusCode();
            }
            catch (Exception exception)
            {
                _logger.Warning($"could not track analytics event {analyticsEvent.Event}: {exception.Message}");
            }
        }
    }
}
