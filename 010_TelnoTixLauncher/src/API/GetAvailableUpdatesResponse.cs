/*
 * Maps the available-updates JSON reply to a display name and a download list; a reply without a
 * downloads key leaves an empty list, not null.
 */
using System.Collections.Generic;
using TelnoTix.Launcher.WebRequest;
using Newtonsoft.Json;

namespace TelnoTix.Launcher.API;

public class GetAvailableUpdatesResponse
{
    [JsonProperty("friendlyName")]
    public string FriendlyName { get; set; }

    [JsonProperty("downloads")]
    public List<UpdateItem> Downloads { get; set; } = new();
}
