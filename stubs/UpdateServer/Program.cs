// Stand-in for the update server (not in the repo) that the main program asks for a newer release: a loopback HTTP
// server answering GET /api/v2/releases/gg/check-version?current_version=… from its release file, read at each
// request: 204 when the given version is the release's or newer, else the release as AppUpdateMetadata JSON, whose
// InstallerURL names this server's GET /installers/<file name>, which serves the installer, honouring Range.
// The release file (setting Release) holds AppUpdateMetadata's fields and "Installer", the installer's path; the
// Checksum, when left out, is the installer's MD5. With no release file, both routes answer 404 (nothing released).
// Each request is printed as one line.
// Start: dotnet run --project stubs/UpdateServer -- --urls http://127.0.0.1:<port> --Release <release.json>
using System.Security.Cryptography;
using System.Text.Json;
using GG.Models.AppUpdate;
using Semver;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

(AppUpdateMetadata Metadata, string Installer)? ReadRelease()
{
    var release = app.Configuration["Release"] ?? "release.json";
    if (!File.Exists(release))
        return null;
    var json = File.ReadAllText(release);
    var installer = JsonDocument.Parse(json).RootElement.GetProperty("Installer").GetString()!;
    return (JsonSerializer.Deserialize<AppUpdateMetadata>(json)!, installer);
}

app.MapGet("/api/v2/releases/gg/check-version", (HttpRequest request, string current_version) =>
{
    if (ReadRelease() is not var (metadata, installer))
    {
        Console.WriteLine($"check-version {request.QueryString} -> no release");
        return Results.NotFound();
    }
    var current = SemVersion.Parse(current_version).ComparePrecedenceTo(SemVersion.Parse(metadata.Version)) >= 0;
    Console.WriteLine($"check-version {request.QueryString} -> {(current ? "current" : metadata.Version)}");
    if (current)
        return Results.NoContent();
    if (metadata.Checksum is "")
        metadata.Checksum = Convert.ToHexString(MD5.HashData(File.ReadAllBytes(installer))).ToLowerInvariant();
    metadata.InstallerURL = $"{request.Scheme}://{request.Host}/installers/{Path.GetFileName(installer)}";
    metadata.FileSize = new FileInfo(installer).Length;
    metadata.UpdateAvailable = true;
    return Results.Json(metadata, JsonSerializerOptions.Default);
});

app.MapGet("/installers/{name}", (HttpRequest request, string name) =>
{
    var installer = ReadRelease()?.Installer;
    Console.WriteLine($"installer {name} Range: {request.Headers.Range}");
    return installer != null && name == Path.GetFileName(installer) ? Results.File(installer, "application/octet-stream", enableRangeProcessing: true) : Results.NotFound();
});

app.Run();
