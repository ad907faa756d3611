/*
 * Declares event tracking and shutdown, plus a client that sends named events with optional
 * properties and a factory that builds such a client.
 */
using System.Collections.Generic;

namespace GG.Services.Analytics
{
    public interface IAnalyticsService
    {
        void Track(Models.AnalyticsEvents.AnalyticsEvent analyticsEvent);
        void TrackWithoutGG(Models.AnalyticsEvents.AnalyticsEvent analyticsEvent);
        void Shutdown();
    }

    public interface ISegmentAnalyticsClient
    {
        void Track(string eventName, IDictionary<string, object>? properties = null);
        void Flush();
    }

    public interface ISegmentAnalyticsClientFactory
    {
        /// <summary>
        /// Only anonymousId and sessionId are declared nullable.
        /// </summary>
        ISegmentAnalyticsClient Create(string writeKey, string apiHost, string? anonymousId, string? sessionId);
    }
}
