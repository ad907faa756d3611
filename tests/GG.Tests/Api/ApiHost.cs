using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;

namespace GG.Tests.Api;

/// <summary>
/// The main program in the test host, started with a fresh install folder (a device-modules.json
/// with one module) and data folder, and its websocket clients.
/// </summary>
public sealed class ApiHost : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("gg-api-").FullName;
    private readonly WebApplicationFactory<Program> _factory;

    public HttpClient Client { get; }

    public IServiceProvider Services => _factory.Services;

    public string DataPath => Path.Combine(_folder, "data");

    /// <summary>The desktop file of the desktop stand-in (DesktopFile).</summary>
    public string DesktopFile => Path.Combine(_folder, "desktop.json");

    /// <param name="installPath">An install folder to start with; when none is given, one with a manifest only.</param>
    public ApiHost(bool enableQuickSetSupport = true, string? installPath = null, string desktop = "{}")
    {
        if (installPath == null)
        {
            installPath = Directory.CreateDirectory(Path.Combine(_folder, "install")).FullName;
            File.WriteAllText(Path.Combine(installPath, "device-modules.json"), """
                {"manifestVersion":"1","modules":[{"id":"example-mouse","version":"1.0.0","productName":"Example Mouse","engineId":1000,
                 "supportedDeviceInterfaces":[{"vid":"0x1038","pid":"0x1836","usagePage":"0xFFC0","usage":"0x0001","interfaceNum":3}]}]}
                """);
        }

        File.WriteAllText(DesktopFile, desktop);
        _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder => builder
            .UseSetting("InstallPath", installPath)
            .UseSetting("DataPath", DataPath)
            .UseSetting("EnableQuickSetSupport", enableQuickSetSupport.ToString())
            .UseSetting("DesktopFile", DesktopFile));
        Client = _factory.CreateClient();
    }

    public async Task<WebSocket> Connect(string group)
    {
        var client = _factory.Server.CreateWebSocketClient();
        return await client.ConnectAsync(new Uri(_factory.Server.BaseAddress, "ws?group=" + group), CancellationToken.None);
    }

    /// <summary>
    /// A Service and a Frontend client, both added to the bus: a message from the frontend has
    /// reached the service.
    /// </summary>
    public async Task<(WebSocket Service, WebSocket Frontend)> ConnectClients()
    {
        var service = await Connect("service");
        var frontend = await Connect("frontend");
        // The server adds a socket to the bus just after accepting it: say hello until the service hears it.
        var heard = service.Receive("EVENT_HELLO");
        while (!heard.IsCompleted)
        {
            await frontend.Send("EVENT_HELLO", null);
            await Task.WhenAny(heard, Task.Delay(250));
        }
        await heard;
        return (service, frontend);
    }

    public void Dispose()
    {
        _factory.Dispose();
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(_folder, true);
    }
}

public static class WebSocketExtensions
{
    public static Task Send(this WebSocket socket, string eventName, object? data) =>
        socket.SendAsync(JsonSerializer.SerializeToUtf8Bytes(new { @event = eventName, data }), WebSocketMessageType.Text, true, CancellationToken.None);

    /// <summary>
    /// The data of the next event of this name, skipping the others; fails after ten seconds.
    /// </summary>
    public static async Task<JsonElement> Receive(this WebSocket socket, string eventName)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        var buffer = new byte[16384];
        while (true)
        {
            var result = await socket.ReceiveAsync(buffer, timeout.Token);
            var message = JsonDocument.Parse(Encoding.UTF8.GetString(buffer, 0, result.Count)).RootElement;
            if (message.GetProperty("event").GetString() == eventName)
                return message.GetProperty("data");
        }
    }
}
