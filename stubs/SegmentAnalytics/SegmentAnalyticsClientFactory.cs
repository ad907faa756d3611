// Stand-in for the outside analytics sink (a Segment client, not served): each tracked event is printed, one line each,
// "segment <apiHost> <writeKey> <event> <properties as JSON>"; nothing is sent anywhere. Compiled into 005.
using System.Collections.Generic;
using System.Text.Json;

namespace GG.Services.Analytics
{
    public class SegmentAnalyticsClientFactory : ISegmentAnalyticsClientFactory
    {
        public ISegmentAnalyticsClient Create(string writeKey, string apiHost, string? anonymousId, string? sessionId) =>
            new SegmentAnalyticsClient(writeKey, apiHost);

        private sealed class SegmentAnalyticsClient(string writeKey, string apiHost) : ISegmentAnalyticsClient
        {
            public void Track(string eventName, IDictionary<string, object>? properties = null) =>
                System.Console.WriteLine($"segment {apiHost} {writeKey} {eventName} {JsonSerializer.Serialize(properties)}");

            public void Flush() => System.Console.Out.Flush();
        }
    }
}
