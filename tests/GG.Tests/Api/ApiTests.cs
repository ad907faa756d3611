/*
 * Checks the HTTP routes and the websocket bus of the main program, which runs in a fresh ApiHost
 * for each test. The host's default manifest declares one module, with engineId 1000. Some tests
 * put data in place through the host's service container and then read it back through the routes.
 * Others connect a service client and a frontend client with ConnectClients before they act, so
 * that an event the server sends can only arrive after both sockets are on the bus.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using GG.Services.Configurations;
using SteelSeries.GG.DeviceModuleInterface.GenericProperties;
using SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.ProfileName;

namespace GG.Tests.Api;

/// <summary>
/// The main program's routes and event bus, each test on a fresh install and data folder.
/// </summary>
public class ApiTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own host and temporary
    /// folders, and Dispose deletes them.
    /// </summary>
    private readonly ApiHost _host = new();

    public void Dispose() => _host.Dispose();

    /// <summary>
    /// Fails the test on any status other than 200 before it parses the body, so callers read the
    /// JSON without checking the response again.
    /// </summary>
    private async Task<JsonElement> Get(string route)
    {
        var response = await _host.Client.GetAsync(route);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    [Fact]
    public async Task DeviceListsComeFromTheCatalogueAndTheUsersDevices()
    {
        // The single device is the one module of the default manifest: moduleName carries its id,
        // and productName carries its productName.
        var device = Assert.Single((await Get("/v1/allDevices")).GetProperty("devices").EnumerateArray());
        Assert.Equal("example-mouse", device.GetProperty("moduleName").GetString());
        Assert.Equal("Example Mouse", device.GetProperty("productName").GetString());
        Assert.False(device.GetProperty("connected").GetBoolean());
        // The catalogue module is not connected, so the connected list and the user's device list
        // both stay empty.
        Assert.Empty((await Get("/v1/allDevices/connected")).GetProperty("devices").EnumerateArray());
        Assert.Empty((await Get("/v1/devices")).GetProperty("devices").EnumerateArray());
    }

    [Fact]
    public async Task ConfigurationsOfADeviceCarryTheirGenericProperties()
    {
        // Writes the profile straight into the repository rather than through a route; 1000 is the
        // manifest's engineId, and the route below uses it as the device id.
        var repository = (IConfigurationRepository)_host.Services.GetService(typeof(IConfigurationRepository))!;
        repository.UpsertProfileSettings("profile-1", 1000, 1,
            new Dictionary<GenericPropertyKey, IGenericPropertyData> { [ProfileName.PropName] = new ProfileNameProperty { Name = "Desktop" } });

        var configuration = Assert.Single((await Get("/v1/devices/1000/configurations")).GetProperty("configurations").EnumerateArray());
        Assert.Equal("profile-1", configuration.GetProperty("id").GetString());
        // The ProfileName key comes back as settings.profileName, with the name inside it.
        Assert.Equal("Desktop", configuration.GetProperty("settings").GetProperty("profileName").GetProperty("name").GetString());
        // A device id with no stored profiles gives an empty list rather than an error.
        Assert.Empty((await Get("/v1/devices/1/configurations")).GetProperty("configurations").EnumerateArray());
    }

    [Fact]
    public async Task AServiceClientsLoadoutsEligibleChangeReachesFrontendClientsAsAppsTrayEvent()
    {
        // The apps tray is off before any client has changed the setting.
        Assert.False((await Get("/appsTray")).GetBoolean());
        var (service, frontend) = await _host.ConnectClients();

        // The server turns a service client's loadoutsEligible setting into an apps tray event for
        // frontend clients.
        await service.Send("EVENT_APP_SETTING_CHANGED", new { key = "loadoutsEligible", value = true });

        Assert.True((await frontend.Receive("EVENT_APPS_TRAY_ENABLE_CHANGED")).GetProperty("isEnabled").GetBoolean());
    }

    [Fact]
    public async Task ContentViewHistoryRecordsViewedContent()
    {
        Assert.False((await Get("/contentViewHistory/intro")).GetProperty("hasContentBeenViewed").GetBoolean());
        // The single-id POST takes no body; the id in the path is enough to record it.
        Assert.Equal(HttpStatusCode.OK, (await _host.Client.PostAsync("/contentViewHistory/intro", null)).StatusCode);
        Assert.True((await Get("/contentViewHistory/intro")).GetProperty("hasContentBeenViewed").GetBoolean());

        Assert.Equal(HttpStatusCode.OK, (await _host.Client.PostAsJsonAsync("/contentViewHistory", new { ids = new[] { "a", "b" } })).StatusCode);
        // "c" was never viewed, so idsViewed holds only a and b, and allViewed is false. The order
        // of that list is not fixed, hence the Order() call.
        var viewed = (await Get("/contentViewHistory?ids=a,b,c")).GetProperty("hasContentBeenViewed");
        Assert.Equal(["a", "b"], viewed.GetProperty("idsViewed").EnumerateArray().Select(id => id.GetString()).Order());
        Assert.False(viewed.GetProperty("allViewed").GetBoolean());
        // "intro" was recorded by the single-id route and "a" by the batch route, so both routes
        // write to the same history.
        Assert.True((await Get("/contentViewHistory?ids=a,intro")).GetProperty("hasContentBeenViewed").GetProperty("allViewed").GetBoolean());
    }

    [Fact]
    public async Task PinnableTabsAreListedAndUpdatedWithAnEvent()
    {
        var tabs = (await Get("/pinnableTab")).EnumerateArray().ToList();
        // "news" starts pinned without any setup.
        Assert.Contains(tabs, tab => tab.GetProperty("name").GetString() == "news" && tab.GetProperty("isPinned").GetBoolean());
        // Connects first so the frontend is on the bus before the POST that raises the event.
        var (_, frontend) = await _host.ConnectClients();

        var response = await _host.Client.PostAsJsonAsync("/pinnableTab", new { name = "news", isPinned = false });
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var changed = await frontend.Receive("EVENT_PINNABLE_TAB_CHANGED");
        Assert.Equal("news", changed.GetProperty("name").GetString());
        Assert.False(changed.GetProperty("isPinned").GetBoolean());
        Assert.DoesNotContain((await Get("/pinnableTab")).EnumerateArray(), tab => tab.GetProperty("name").GetString() == "news" && tab.GetProperty("isPinned").GetBoolean());

        // An unknown tab name gives 404. An empty name is rejected before the lookup, with 400 and
        // an error body.
        Assert.Equal(HttpStatusCode.NotFound, (await _host.Client.PostAsJsonAsync("/pinnableTab", new { name = "nothing", isPinned = true })).StatusCode);
        var empty = await _host.Client.PostAsJsonAsync("/pinnableTab", new { name = "", isPinned = true });
        Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
        Assert.Equal("`name` must be non-empty.", (await empty.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("error").GetString());
    }

    [Fact]
    public async Task ConfigMetadataChangeIsSentToClientsOnlyWithQuickSetSupport()
    {
        var (service, frontend) = await _host.ConnectClients();

        // The POST broadcasts to both groups, so each client gets the same event.
        Assert.Equal(HttpStatusCode.OK, (await _host.Client.PostAsync("/v1/loadouts/notifyConfigMetadataChange", null)).StatusCode);
        await service.Receive("EVENT_LOADOUTS_CONFIG_METADATA_CHANGE");
        await frontend.Receive("EVENT_LOADOUTS_CONFIG_METADATA_CHANGE");

        // A second host runs beside the first, with its own folder. When QuickSet support is off,
        // the route is not served and gives 404.
        using var withoutQuickSet = new ApiHost(enableQuickSetSupport: false);
        Assert.Equal(HttpStatusCode.NotFound, (await withoutQuickSet.Client.PostAsync("/v1/loadouts/notifyConfigMetadataChange", null)).StatusCode);
    }

    [Fact]
    public async Task ServiceAndFrontendClientsReceiveEachOthersMessages()
    {
        var (service, frontend) = await _host.ConnectClients();

        await service.Send("EVENT_FROM_SERVICE", new { n = 1 });
        Assert.Equal(1, (await frontend.Receive("EVENT_FROM_SERVICE")).GetProperty("n").GetInt32());
        await frontend.Send("EVENT_FROM_FRONTEND", new { n = 2 });
        Assert.Equal(2, (await service.Receive("EVENT_FROM_FRONTEND")).GetProperty("n").GetInt32());

        // A plain GET on /ws, with no websocket upgrade, gives 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await _host.Client.GetAsync("/ws?group=service")).StatusCode);
        // Only the service and frontend groups are accepted; the group "all" makes the connect
        // fail.
        await Assert.ThrowsAnyAsync<Exception>(() => _host.Connect("all"));
    }
}
