/*
 * Wraps a version string; deserialization fails if the "version" field is missing.
 */
using System;
using Newtonsoft.Json;
using Serilog;

namespace TelnoTix.Launcher.WebRequest
{
    [Serializable]
    public class SemanticVersion
    {
        [JsonProperty("version", Required = Required.Always)]
        public string Value { get; set; }
    }
}
