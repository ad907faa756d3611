// Stand-in for the update server (not in the repo) that the main program asks for a newer release: a loopback HTTP
// server answering GET /api/v2/releases/gg/check-version?current_version=… from its release file, read at each
// request: 204 when the given version is the release's or newer, else the release as AppUpdateMetadata JSON, whose
// InstallerURL names this server's GET /installers/<file name>, which serves the installer, honouring Range.
// The release file (setting Release) holds AppUpdateMetadata's fields and "Installer", the installer's path; the
// Checksum, when left out, is the installer's MD5. Each request is printed as one line.
// Start: dotnet run --project stubs/UpdateServer -- --urls http://127.0.0.1:<port> --Release <release.json>
using System.Security.Cryptography;
using System.Text.Json;
using GG.Models.AppUpdate;
using Semver;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

(AppUpdateMetadata Metadata, string Installer) ReadRelease()
{
    var json = File.ReadAllText(app.Configuration["Release"] ?? "release.json");
    var installer = JsonDocument.Parse(json).RootElement.GetProperty("Installer").GetString()!;
    return (JsonSerializer.Deserialize<AppUpdateMetadata>(json)!, installer);
}

app.MapGet("/api/v2/releases/gg/check-version", (HttpRequest request, string current_version) =>
{
    var (metadata, installer) = ReadRelease();
    var current = SemVersion.Parse(current_version).ComparePrecedenceTo(SemVersion.Parse(metadata.Version)) >= 0;
    Console.WriteLine($"check-version {request.QueryString} -> {(current ? "current" : metadata.Version)}");
    if (current)
        return Results.NoContent();
    using (var file = File.OpenRead(installer))
        metadata.Checksum = metadata.Checksum is "" ? Convert.ToHexString(MD5.HashData(file)).ToLowerInvariant() : metadata.Checksum;
    metadata.InstallerURL = $"{request.Scheme}://{request.Host}/installers/{Path.GetFileName(installer)}";
    metadata.FileSize = new FileInfo(installer).Length;
    metadata.UpdateAvailable = true;
    return Results.Json(metadata, JsonSerializerOptions.Default);
});

app.MapGet("/installers/{name}", (HttpRequest request, string name) =>
{
    var (_, installer) = ReadRelease();
    Console.WriteLine($"installer {name} Range: {request.Headers.Range}");
    return name == Path.GetFileName(installer) ? Results.File(installer, "application/octet-stream", enableRangeProcessing: true) : Results.NotFound();
});

app.Run();
