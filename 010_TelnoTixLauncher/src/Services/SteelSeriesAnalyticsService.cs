/*
 * Posts analytics events as JSON to an "analytics/track" path under a server endpoint that is read
 * once at construction. If no endpoint is configured, the service still works, but every send only
 * logs a warning. Exceptions from serializing or posting are logged and swallowed instead of
 * reaching the caller.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using TelnoTix.Launcher.Analytics;
using TelnoTix.Launcher.Extensions;
using TelnoTix.Launcher.Utilities;
using Ardalis.GuardClauses;
using Flurl;
using Microsoft.Extensions.Logging;

namespace TelnoTix.Launcher.Services
{
    public class SteelSeriesAnalyticsService : IAnalyticsService, IDisposable
    {
        private readonly ILogger<SteelSeriesAnalyticsService> _logger;
        private readonly HttpClient _httpClient;

        private readonly Uri _endpoint;

        public SteelSeriesAnalyticsService(ILogger<SteelSeriesAnalyticsService> logger, HttpClient httpClient)
        {
            _logger = logger;
            _httpClient = httpClient;
            var serverEndpoint = SteelSeriesUtility.GetServerEndpoint();
            if (string.IsNullOrEmpty(serverEndpoint))
            {
                _logger.LogWarning("Analytics service endpoint is not configured.");
                // Returning here leaves _endpoint null, and SendEventAsync checks for that before
                // each send.
                return;
            }

            // Each segment is joined to the base with a single slash, which gives
            // <endpoint>/analytics/track.
            _endpoint = serverEndpoint
                .AppendPathSegment("analytics")
                .AppendPathSegment("track")
                .ToUri();
        }

        public async Task SendEventAsync<T>(T launcherEvent) where T : LauncherEvent
        {
            if (_endpoint == null)
            {
                _logger.LogWarning("Analytics service endpoint is not configured.");
                return;
            }

            // The endpoint check runs first, so a null event is only rejected when an endpoint
            // exists.
            Guard.Against.Null(launcherEvent, nameof(launcherEvent));
            try
            {
                var analyticsEvent = launcherEvent.ToJson();
                await _httpClient.PostJson(_endpoint, analyticsEvent);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to send event to analytics service.");
            }
        }

        public void Dispose()
        {
            _httpClient?.Dispose();
        }
    }
}
