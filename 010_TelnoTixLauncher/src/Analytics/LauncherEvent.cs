/*
 * Base for analytics events: it serializes the subclass's Name as "event", followed by a
 * "properties" dictionary that every instance seeds with an "app" entry.
 */
using System;
using TelnoTix.Launcher.Extensions;
using Newtonsoft.Json;

namespace TelnoTix.Launcher.Analytics
{
    [Serializable]
    public abstract class LauncherEvent
    {
        [JsonProperty("event", Order = 0)]
        public abstract string Name { get; }

        [JsonIgnore]
        public IReadonlyLauncherEventProperties Properties => _properties.AsReadonly();

        [JsonProperty("properties", Order = 1)]
        private LauncherEventProperties _properties = new();

        protected LauncherEvent()
        {
            // This runs before any subclass constructor body, so "app" is added ahead of the
            // subclass's own properties.
            AddProperty("app", "threeDAT");
        }

        protected void AddProperty<T>(string key, T value)
        {
            _properties?.AddSafe(key, value);
        }
    }
}
