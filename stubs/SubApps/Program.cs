// Stand-ins for the product's local sub-app processes that are not in the repo. The role is the name the program was
// started under (the build makes copies named oldGG.exe, engine.exe and TelnoTix.Launcher.exe):
// - oldGG: the legacy app's loopback HTTP server. It keeps the overlays registered with it (POST /overlays; GET
//   /overlays/{product} lists them with how often each was shown and the last title and content) and shows them (POST
//   /overlays/{product}/{overlay}/show: 404 for one never registered, not shown while disabled), keeps keyboard
//   shortcuts (GET and PUT /keyboardShortcuts, POST /keyboardShortcuts/{id}/reset puts the default trigger back),
//   takes analytics events (POST /analytics/track; GET /analytics/track lists those taken) and lists the games in the
//   scanned-games file (--games, default scannedGames.json in the working folder: {"scannedGames":[…]}, read at each
//   request) at GET /v1/scannedGames.
//   With --gg <websocket URL of the main program> it connects as a client once it listens, sends EVENT_SUB_APP_READY
//   for "oldGG", and POST /keyboardShortcuts/{id}/press stands for the user pressing that shortcut: it sends
//   EVENT_KEYBOARD_SHORTCUT {shortcutId} on that socket.
// - engine: duplicates loadout configs (POST /v2/loadouts/configs/{configId}/duplicate {profileId,…} answers a new
//   {configId}) and lists the ids created for a profile (GET /v1/loadouts/{profileId}/configs → {configIds}).
// - any other name (the helpers the program starts, such as the performance coach's launcher): prints its arguments
//   and runs until it is ended.
// Every request is printed as "<role> <method> <path> <body>". Listens where --urls says (for example
// http://127.0.0.1:6330).
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var role = Path.GetFileNameWithoutExtension(Environment.GetCommandLineArgs()[0]);
if (role != "oldGG" && role != "engine")
{
    Console.WriteLine($"{role} {string.Join(' ', args)}");
    await Task.Delay(Timeout.Infinite);
}

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
var state = new object();
app.Use(async (context, next) =>
{
    context.Request.EnableBuffering();
    var body = await new StreamReader(context.Request.Body).ReadToEndAsync();
    context.Request.Body.Position = 0;
    Console.WriteLine($"{role} {context.Request.Method} {context.Request.Path} {body}");
    await next();
});

if (role == "engine")
{
    var createdForProfile = new Dictionary<string, List<string>>();
    app.MapPost("/v2/loadouts/configs/{configId}/duplicate", (string configId, JsonObject payload) =>
    {
        if (payload["profileId"]?.GetValue<string>() is not { Length: > 0 } profileId)
            return Results.BadRequest();
        var newId = Guid.NewGuid().ToString();
        lock (state)
        {
            if (!createdForProfile.TryGetValue(profileId, out var ids))
                createdForProfile[profileId] = ids = [];
            ids.Add(newId);
        }
        return Results.Ok(new { configId = newId });
    });
    app.MapGet("/v1/loadouts/{profileId}/configs", (string profileId) =>
    {
        lock (state)
            return Results.Ok(new { configIds = createdForProfile.GetValueOrDefault(profileId) ?? [] });
    });
    app.Run();
    return;
}

var products = new Dictionary<string, Dictionary<string, JsonObject>>();
var shortcuts = new Dictionary<int, JsonObject>();
ClientWebSocket? socket = null;
var gamesFile = app.Configuration["games"] ?? "scannedGames.json";

app.MapPost("/overlays", (JsonObject payload) =>
{
    if (payload["productName"]?.GetValue<string>() is not { Length: > 0 } product || payload["overlays"] is not JsonArray overlays)
        return Results.BadRequest();
    lock (state)
    {
        if (!products.TryGetValue(product, out var registered))
            products[product] = registered = [];
        foreach (var overlay in overlays.OfType<JsonObject>())
        {
            var setting = (JsonObject)overlay.DeepClone();
            setting["enabled"] = overlay["defaultEnabledValue"]?.GetValue<bool>() ?? true;
            setting["shown"] = 0;
            registered[overlay["name"]!.GetValue<string>()] = setting;
        }
    }
    return Results.Ok();
});
app.MapGet("/overlays/{product}", (string product) =>
{
    lock (state)
        return products.TryGetValue(product, out var registered)
            ? Results.Ok(new JsonObject
            {
                ["get_product_overlays_settings"] = new JsonObject
                {
                    ["Settings"] = new JsonArray(registered.Values.Select(s => (JsonNode)s.DeepClone()).ToArray()),
                    ["SubAppOverlaysEnabled"] = true
                }
            })
            : Results.NotFound();
});
app.MapPost("/overlays/{product}/{overlay}/show", (string product, string overlay, JsonObject payload) =>
{
    lock (state)
    {
        if (!products.TryGetValue(product, out var registered) || !registered.TryGetValue(overlay, out var setting))
            return Results.NotFound();
        if (setting["enabled"]!.GetValue<bool>())
        {
            setting["shown"] = setting["shown"]!.GetValue<int>() + 1;
            setting["lastShown"] = new JsonObject { ["title"] = payload["title"]?.DeepClone(), ["content"] = payload["content"]?.DeepClone() };
        }
    }
    return Results.Ok();
});

app.MapGet("/keyboardShortcuts", () =>
{
    lock (state)
        return Results.Ok(new JsonArray(shortcuts.Values.Select(s => (JsonNode)s.DeepClone()).ToArray()));
});
app.MapPut("/keyboardShortcuts", (JsonObject shortcut) =>
{
    if (shortcut["id"]?.GetValue<int>() is not int id)
        return Results.BadRequest();
    lock (state)
        shortcuts[id] = shortcut;
    return Results.Ok();
});
app.MapPost("/keyboardShortcuts/{id:int}/reset", (int id) =>
{
    lock (state)
    {
        if (shortcuts.TryGetValue(id, out var shortcut))
        {
            var defaultTrigger = shortcut["defaultTrigger"]?.GetValue<string>();
            shortcut["triggerData"] = string.IsNullOrEmpty(defaultTrigger) ? null : defaultTrigger;
        }
    }
    return Results.Ok();
});
app.MapPost("/keyboardShortcuts/{id:int}/press", async (int id) =>
{
    if (socket is not { State: WebSocketState.Open })
        return Results.Conflict("not connected to the main program");
    await Send(socket, "EVENT_KEYBOARD_SHORTCUT", new JsonObject { ["shortcutId"] = id });
    return Results.Ok();
});

var tracked = new JsonArray();
app.MapPost("/analytics/track", (JsonObject analyticsEvent) =>
{
    if (analyticsEvent["event"]?.GetValue<string>() is not { Length: > 0 })
        return Results.BadRequest();
    lock (state)
        tracked.Add(analyticsEvent.DeepClone());
    return Results.Ok();
});
app.MapGet("/analytics/track", () =>
{
    lock (state)
        return Results.Ok(tracked.DeepClone());
});

app.MapGet("/v1/scannedGames", () =>
{
    try
    {
        var games = JsonNode.Parse(File.ReadAllText(gamesFile));
        return games?["scannedGames"] is JsonArray ? Results.Ok(games) : Results.Problem("no scannedGames list in " + gamesFile);
    }
    catch (Exception e) when (e is IOException or JsonException)
    {
        return Results.Problem($"{gamesFile}: {e.Message}");
    }
});

if (app.Configuration["gg"] is { Length: > 0 } ggAddress)
{
    app.Lifetime.ApplicationStarted.Register(() => Task.Run(async () =>
    {
        var client = new ClientWebSocket();
        await client.ConnectAsync(new Uri(ggAddress), CancellationToken.None);
        socket = client;
        await Send(client, "EVENT_SUB_APP_READY", new JsonObject { ["subAppName"] = "oldGG" });
        var buffer = new byte[4096];
        while ((await client.ReceiveAsync(buffer, CancellationToken.None)).MessageType != WebSocketMessageType.Close)
        {
        }
    }));
}
app.Run();

static Task Send(ClientWebSocket socket, string eventName, JsonNode data)
{
    lock (socket)
        return socket.SendAsync(Encoding.UTF8.GetBytes(new JsonObject { ["event"] = eventName, ["data"] = data }.ToJsonString()),
            WebSocketMessageType.Text, true, CancellationToken.None);
}
