/*
 * Builds a temporary install folder and data folder, signs sub-app programs into the install
 * folder, and runs the main program in process on a free loopback port. The addresses and start
 * arguments of the oldGG and engine sub-apps are passed to it as settings. Tests reach the
 * sub-apps through the two HttpClients, the main program's services through Get, its websockets
 * through Connect, and its log through ReadLog. Dispose stops the engine, then the server, closes
 * pooled SQLite connections and deletes the temporary folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text.Json;
using GG.Tests.Api;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace GG.Tests.SubApps;

/// <summary>
/// The main program on a loopback port with the sub-app stand-ins (stubs/SubApps) in its install folder, signed as first
/// party: it starts old GG itself, which connects back to it; the engine stand-in is started here. A scanned-games file
/// for old GG, and the localization template of the install folder.
/// </summary>
public sealed class SubAppsHost : IDisposable
{
    /// <summary>
    /// Root of every file the host creates; Dispose deletes it recursively.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("gg-subapps-").FullName;
    private readonly WebApplicationFactory<Program> _factory;
    private readonly Process _engine;
    /// <summary>
    /// The main program's port, chosen once and used for its urls setting, the oldGG callback
    /// argument and Connect.
    /// </summary>
    private readonly int _port = FreePort();

    public string StandIns { get; }
    public string InstallPath { get; }
    /// <summary>
    /// ReadLog expects exactly one file in this folder.
    /// </summary>
    private string LogsPath => Path.Combine(_folder, "data", "logs");
    public HttpClient OldGG { get; }
    public HttpClient Engine { get; }

    public SubAppsHost()
    {
        InstallPath = Directory.CreateDirectory(Path.Combine(_folder, "install")).FullName;
        var built = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the test output folder to the sub-app project's bin folder. It reuses the
        // configuration folder name, the parent of the output folder, so both projects are taken
        // from the same build configuration.
        StandIns = Path.Combine(built.FullName, "../../../../../stubs/SubApps/bin", built.Parent!.Name, "net10.0");
        foreach (var role in new[] { "oldGG", "engine", "TelnoTix.Launcher" })
        {
            // Each program is signed into the install folder, and its runtimeconfig is copied
            // beside it so dotnet can run the exe.
            CodeSigning.Sign(Path.Combine(StandIns, role + ".exe"), Path.Combine(InstallPath, role + ".exe"));
            File.Copy(Path.Combine(StandIns, role + ".runtimeconfig.json"), Path.Combine(InstallPath, role + ".runtimeconfig.json"));
        }
        Directory.CreateDirectory(Path.Combine(InstallPath, "localization"));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "install/localization/en_US.json"), Path.Combine(InstallPath, "localization/en_US.json"));
        // An empty module manifest.
        File.WriteAllText(Path.Combine(InstallPath, "device-modules.json"), """{"manifestVersion":"1","modules":[]}""");
        File.WriteAllText(Path.Combine(InstallPath, "scannedGames.json"),
            """{"scannedGames":[{"unique_identifier":"game-1","name":"Example Game","exe_path":"/games/example/game.exe"}]}""");

        // Each sub-app gets its own free port, separate from the main program's.
        var oldGG = $"http://127.0.0.1:{FreePort()}";
        var engine = $"http://127.0.0.1:{FreePort()}";
        _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder => builder
            .UseSetting("InstallPath", InstallPath)
            .UseSetting("DataPath", Path.Combine(_folder, "data"))
            .UseSetting("urls", $"http://127.0.0.1:{_port}")
            .UseSetting("OldGGAddress", oldGG)
            .UseSetting("EngineAddress", engine)
            .UseSetting("OldGGArgs:0", "--urls=" + oldGG)
            .UseSetting("OldGGArgs:1", $"--gg=ws://127.0.0.1:{_port}/ws?group=service"));
        // UseKestrel makes the factory listen on the real port from urls, which the separate
        // sub-app processes need; it is called before StartServer.
        _factory.UseKestrel();
        _factory.StartServer();
        // The engine is started here with dotnet. Its process handle is kept so Dispose can kill
        // it.
        _engine = Process.Start("dotnet", [Path.Combine(InstallPath, "engine.exe"), "--urls", engine])!;
        OldGG = new HttpClient { BaseAddress = new Uri(oldGG) };
        Engine = new HttpClient { BaseAddress = new Uri(engine) };
    }

    public string ReadLog()
    {
        // FileShare.ReadWrite allows reading while the server still has the log open for writing.
        // Single throws unless there is exactly one log file.
        using var reader = new StreamReader(new FileStream(Directory.GetFiles(LogsPath).Single(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        return reader.ReadToEnd();
    }

    /// <summary>
    /// GetRequiredService throws if T is not registered.
    /// </summary>
    public T Get<T>() where T : notnull => _factory.Services.GetRequiredService<T>();

    public async Task<WebSocket> Connect(string group)
    {
        var socket = new ClientWebSocket();
        // The group query value picks the connection group, such as frontend or service.
        await socket.ConnectAsync(new Uri($"ws://127.0.0.1:{_port}/ws?group={group}"), CancellationToken.None);
        return socket;
    }

    /// <summary>
    /// The loadout overlays registered with old GG, once it has started and said it is ready.
    /// </summary>
    public Task<JsonElement> OldGGOverlays(string product) => Eventually(async () =>
    {
        var response = await OldGG.GetAsync("/overlays/" + product);
        // Any status other than OK gives null, and a failed connection throws
        // HttpRequestException; either way Eventually tries again.
        return response.StatusCode == HttpStatusCode.OK
            ? (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("get_product_overlays_settings").GetProperty("Settings")
            : (JsonElement?)null;
    });

    /// <summary>
    /// The first value that is not null within ten seconds.
    /// </summary>
    public static async Task<T> Eventually<T>(Func<Task<T?>> probe) where T : struct
    {
        // 100 tries with a 100 ms wait between them make up the ten seconds. A probe that throws
        // HttpRequestException counts as returning no value.
        for (var tries = 0; tries < 100; tries++)
        {
            try
            {
                if (await probe() is T value)
                    return value;
            }
            catch (HttpRequestException)
            {
            }
            await Task.Delay(100);
        }
        throw new TimeoutException();
    }

    private static int FreePort()
    {
        // Binding to port 0 lets the operating system choose an unused port. The listener closes
        // on return, so the port is only likely, not certain, to be free when it is used later.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    public void Dispose()
    {
        // The engine is killed and awaited before the server is disposed. Clearing the SQLite
        // pools closes pooled connections to the database file before the folder is deleted.
        _engine.Kill();
        _engine.WaitForExit();
        _factory.Dispose();
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(_folder, true);
    }
}
