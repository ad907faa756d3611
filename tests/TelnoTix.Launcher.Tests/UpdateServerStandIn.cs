// Stand-in for the update server (download list and zips) and the GG server's analytics route, on loopback.
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace TelnoTix.Launcher.Tests;

/// <summary>
/// Serves the download list, the zips and the analytics route from Items over HttpListener,
/// recording each request's path and query in Requests and each analytics body in Events; Serve
/// runs from the constructor until Dispose closes the listener.
/// </summary>
public sealed class UpdateServerStandIn : IDisposable
{
    private readonly HttpListener _listener = new();
    public string Address { get; } = $"http://127.0.0.1:{FreePort()}/";
    public List<(string Name, string Version, string InstallPath, string Executable, byte[] Zip)> Items { get; } = new();
    public List<string> Requests { get; } = new();
    public List<string> Events { get; } = new();
    /// <summary>
    /// Applies only to /files/ responses, which still carry the item's bytes as their body.
    /// </summary>
    public int FilesStatus { get; set; } = 200;

    public UpdateServerStandIn()
    {
        _listener.Prefixes.Add(Address);
        _listener.Start();
        // Discarded on purpose: the accept loop runs in the background.
        _ = Serve();
    }

    public static int FreePort()
    {
        // Binding port 0 makes the OS assign a free port, which is read back and released.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static byte[] Zip(params (string Name, string Text)[] files)
    {
        // Left open by the archive so ToArray can read it after disposing the archive writes the
        // zip's central directory.
        var stream = new MemoryStream();
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            foreach (var (name, text) in files)
            {
                var entry = zip.CreateEntry(name);
                entry.ExternalAttributes = 0x1ED << 16; // rwxr-xr-x, which the extraction keeps on Linux
                using var writer = new StreamWriter(entry.Open());
                writer.Write(text);
            }
        return stream.ToArray();
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            var context = await _listener.GetContextAsync();
            var path = context.Request.Url!.AbsolutePath;
            // Recorded before routing, so a path with no route is also listed and gets 200 with an
            // empty body.
            lock (Requests) Requests.Add(context.Request.Url.PathAndQuery);
            byte[] body = [];
            if (path == "/api/downloads/gg")
                body = Encoding.UTF8.GetBytes("{\"friendlyName\":\"Test App\",\"downloads\":[" + string.Join(",", Items.Select(item =>
                    $"{{\"name\":\"{item.Name}\",\"version\":\"{item.Version}\",\"url\":\"{Address}files/{item.Name}.zip\",\"installPath\":\"{item.InstallPath}\",\"executableName\":\"{item.Executable}\"}}")) + "]}");
            else if (path.StartsWith("/files/"))
                body = Items.First(item => path == $"/files/{item.Name}.zip").Zip;
            else if (path == "/analytics/track")
                lock (Events) Events.Add(new StreamReader(context.Request.InputStream).ReadToEnd());
            context.Response.StatusCode = path.StartsWith("/files/") ? FilesStatus : 200;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body);
            context.Response.Close();
        }
    }

    /// <summary>
    /// Closing the listener ends the Serve loop.
    /// </summary>
    public void Dispose() => _listener.Close();
}
