using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.WebSockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using GG.Tests.Api;

namespace GG.Tests.AppUpdate;

/// <summary>
/// The main program as a process with the update server stand-in, the tray stand-in on its standard input and output,
/// and the sc.exe stand-in running a copy of 001 beside a signed updater stand-in. The installer released is the
/// updater stand-in too, signed by a throw-away certificate that SSL_CERT_FILE trusts. A Frontend client hears the
/// events of the checks that a click starts; the first check runs at start, before any client can connect.
/// </summary>
public sealed class AppUpdateTests : IDisposable
{
    private const string Progress = "EVENT_APP_UPDATE_DOWNLOAD_PROGRESS";
    /// <summary>
    /// This is the notification that a failed check prints; tests that start with no release wait
    /// for it before doing anything else.
    /// </summary>
    private const string DownloadRetry = "tray notification: Update download failed | The SteelSeries GG update could not be downloaded. Click to try again.";
    /// <summary>
    /// Every path lives under this one folder, so deleting it in Dispose clears all test files.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("gg-update-").FullName;
    /// <summary>
    /// Every started process is kept here so Dispose can kill any that are still alive.
    /// </summary>
    private readonly List<Run> _runs = new();
    private string Install => Path.Combine(_folder, "install");
    private string Data => Path.Combine(_folder, "data");
    /// <summary>
    /// Downloads land in this folder; the tests compare its files with the released installer.
    /// </summary>
    private string Updates => Path.Combine(Data, "updates");
    private string MidaLin => Path.Combine(_folder, "midalin");
    private string Release => Path.Combine(_folder, "release.json");
    /// <summary>
    /// The file name is the one the tests expect to find in Updates and among the updater
    /// arguments.
    /// </summary>
    private string Installer => Path.Combine(_folder, "SteelSeriesGG99.exe");

    public AppUpdateTests()
    {
        Directory.CreateDirectory(Path.Combine(Install, "localization"));
        File.WriteAllText(Path.Combine(Install, "device-modules.json"), """{"manifestVersion":"1","modules":[]}""");
        File.Copy(Path.Combine(AppContext.BaseDirectory, "install/localization/en_US.json"), Path.Combine(Install, "localization/en_US.json"));
        Directory.CreateDirectory(MidaLin);
        foreach (var file in Directory.GetFiles(Setting("MidaLinDir")))
            File.Copy(file, Path.Combine(MidaLin, Path.GetFileName(file)));
        Sign(Path.Combine(MidaLin, "SteelSeriesGGUpdateService.exe"));
    }

    public void Dispose()
    {
        foreach (var run in _runs.Where(r => !r.Process.HasExited))
        {
            // Kill(true) ends the whole process tree, including any children, and WaitForExit
            // makes sure they are gone before their files are deleted.
            run.Process.Kill(true);
            run.Process.WaitForExit();
        }
        Directory.Delete(_folder, true);
    }

    [Fact]
    public async Task ANewerReleaseIsDownloadedValidatedAndInstalledThroughTheUpdateServiceProxy()
    {
        // Nothing is released when the program starts: the first check fails and offers a retry.
        var (gg, _) = Start();
        gg.WaitFor(DownloadRetry);
        using var frontend = await Connect(gg);
        // The release is written only after startup, so it is the click's check that finds it, not
        // the first check.
        Sign(Installer);
        WriteRelease("99.0.0");

        gg.Click();
        // Reads progress events until one reports 100.
        while ((await frontend.Receive(Progress)).GetProperty("progress").GetInt32() < 100)
        {
        }
        await frontend.Receive("EVENT_APP_UPDATE_DOWNLOAD_READY");
        var ready = await frontend.Receive("EVENT_APP_UPDATE_INSTALL_READY");
        Assert.Equal("99.0.0", ready.GetProperty("version").GetString());
        Assert.True(ready.GetProperty("updateAvailable").GetBoolean());
        gg.WaitFor("tray notification: Update ready | SteelSeries GG 99.0.0 is ready. Click to install.");
        Assert.Equal(File.ReadAllBytes(Installer), File.ReadAllBytes(Path.Combine(Updates, "SteelSeriesGG99.exe")));

        gg.Click();
        await frontend.Receive("EVENT_APP_UPDATE_INSTALL_STARTED");
        // Compares, in order, each line of updater-options.txt with the install arguments; the
        // checksum is the lowercase hex MD5 that Md5 computes.
        Assert.Equal(["--installPath", Install, "--dataPath", Data, "--mode", "install", "--installPackageName", "SteelSeriesGG99.exe",
            "--checksum", Md5(Installer), "--type", "full", "--openFrontend", "--forceStartCore"],
            File.ReadAllLines(Path.Combine(MidaLin, "updater-options.txt")));
    }

    [Fact]
    public async Task TheCurrentVersionIsReportedAndNothingIsDownloaded()
    {
        var (gg, server) = Start();
        gg.WaitFor(DownloadRetry);
        using var frontend = await Connect(gg);
        Sign(Installer);
        // The version 0.1.0 is not reported as newer, so the check ends with version-is-current.
        WriteRelease("0.1.0");

        gg.Click();
        await frontend.Receive("EVENT_APP_UPDATE_VERSION_IS_CURRENT");
        Assert.DoesNotContain(server.Lines, line => line.StartsWith("installer"));
        // Updates may not exist at all, so only a folder that exists is checked for files.
        Assert.False(Directory.Exists(Updates) && Directory.EnumerateFiles(Updates).Any());
    }

    [Theory]
    [InlineData(true, "00112233445566778899aabbccddeeff")]
    [InlineData(false, "")]
    public async Task AWrongChecksumOrAnUnsignedInstallerIsRemovedAndAClickDownloadsItAgain(bool signed, string checksum)
    {
        // The two cases are a signed installer with a checksum the test expects not to match, and
        // an unsigned copy with an empty checksum.
        if (signed)
            Sign(Installer);
        else
            File.Copy(Setting("UpdaterExe"), Installer);
        // The release exists before startup, so the first check already downloads it and fails
        // verification.
        WriteRelease("99.0.0", checksum);

        var (gg, server) = Start();
        gg.WaitFor("tray notification: Update could not be verified | SteelSeries GG 99.0.0 could not be verified. Click to download it again.");
        WaitUntil(() => !Directory.EnumerateFiles(Updates).Any());
        using var frontend = await Connect(gg);

        gg.Click();
        await frontend.Receive(Progress);
        // The count is two: one failure from the startup check and one from the download this
        // click started.
        Assert.Equal(2, (await frontend.Receive("EVENT_APP_UPDATE_VALIDATION_ERROR")).GetProperty("errorCount").GetInt32());
        // Each of the two downloads shows up in the server log as one request with a Range header.
        WaitUntil(() => server.Lines.Count(line => line.StartsWith("installer SteelSeriesGG99.exe Range: ")) == 2);
        WaitUntil(() => !Directory.EnumerateFiles(Updates).Any());
        Assert.DoesNotContain(gg.Lines, line => line.StartsWith("tray notification: Update ready"));
    }

    [Fact]
    public void AnInterruptedDownloadResumesFromWhereItStopped()
    {
        Sign(Installer);
        WriteRelease("99.0.0");
        var installer = File.ReadAllBytes(Installer);
        Directory.CreateDirectory(Updates);
        // Leaves the first 1000 bytes of the installer as a partial download.
        File.WriteAllBytes(Path.Combine(Updates, "SteelSeriesGG99.exe"), installer[..1000]);

        var (gg, server) = Start();
        gg.WaitFor("tray notification: Update ready");
        // The request asks for bytes=1000-, so the download resumes at byte 1000 and the finished
        // file equals the whole installer.
        Assert.Equal("installer SteelSeriesGG99.exe Range: bytes=1000-", server.WaitFor("installer"));
        Assert.Equal(installer, File.ReadAllBytes(Path.Combine(Updates, "SteelSeriesGG99.exe")));
    }

    private sealed class Run
    {
        public required Process Process;
        /// <summary>
        /// The output handler adds lines from another thread while the test reads them, hence a
        /// concurrent queue.
        /// </summary>
        public readonly ConcurrentQueue<string> Lines = new();

        /// <summary>
        /// Polls every 50 ms for up to 30 s and returns the earliest line with that prefix. A
        /// second wait for the same prefix therefore returns at once. On timeout it throws with all
        /// lines collected, to help diagnosis.
        /// </summary>
        public string WaitFor(string prefix)
        {
            for (var end = DateTime.Now.AddSeconds(30); DateTime.Now < end; Thread.Sleep(50))
                if (Lines.FirstOrDefault(line => line.StartsWith(prefix)) is { } found)
                    return found;
            throw new TimeoutException(string.Join("\n", Lines));
        }

        /// <summary>
        /// A line on the tray's input: a click on its last notification.
        /// </summary>
        public void Click() => Process.StandardInput.WriteLine();
    }

    /// <summary>
    /// The update server stand-in on its release file, then the main program pointed at it, with sc.exe and 001 found
    /// where the stand-ins say.
    /// </summary>
    private (Run GG, Run Server) Start()
    {
        // Port 0 lets the system pick a free port; Address then reads the real one from the log.
        var server = StartProcess(Setting("UpdateServerDll"), "--urls", "http://127.0.0.1:0", "--Release", Release);
        var gg = StartProcess(Setting("GGApiDll"), "--urls", "http://127.0.0.1:0", "--InstallPath", Install, "--DataPath", Data,
            "--UpdateServerAddress", Address(server));
        // Blocks until the main program is listening, so callers can connect right away.
        Address(gg);
        return (gg, server);
    }

    private Run StartProcess(string dll, params string[] args)
    {
        var info = new ProcessStartInfo("dotnet", [dll, .. args]) { RedirectStandardOutput = true, RedirectStandardInput = true };
        // StartProcess serves both the server and the main program, so both get these variables.
        info.Environment["SYSTEMROOT"] = Setting("ServiceManagerDir");
        info.Environment["MIDALIN_DIR"] = MidaLin;
        var run = new Run { Process = new Process { StartInfo = info } };
        run.Process.OutputDataReceived += (_, e) =>
        {
            // Data is null when the stream ends; only real lines are queued.
            if (e.Data != null)
                run.Lines.Enqueue(e.Data);
        };
        run.Process.Start();
        // Reading starts only after Start, since no output stream exists before then.
        run.Process.BeginOutputReadLine();
        _runs.Add(run);
        return run;
    }

    private static string Address(Run run) => run.WaitFor("      Now listening on: ").Split(": ")[1];

    private static async Task<WebSocket> Connect(Run gg)
    {
        var socket = new ClientWebSocket();
        await socket.ConnectAsync(new Uri(Address(gg).Replace("http", "ws") + "/ws?group=frontend"), CancellationToken.None);
        return socket;
    }

    /// <summary>
    /// The serializer keeps the property names as written, so the file has Version,
    /// ApplicationName, Checksum and Installer. Installer holds the installer's full path.
    /// </summary>
    private void WriteRelease(string version, string checksum = "") =>
        File.WriteAllText(Release, JsonSerializer.Serialize(new { Version = version, ApplicationName = "SteelSeries GG", Checksum = checksum, Installer }));

    private static void WaitUntil(Func<bool> condition)
    {
        // Polls every 50 ms and fails the test once 10 s have passed without the condition
        // holding.
        for (var end = DateTime.Now.AddSeconds(10); !condition(); Thread.Sleep(50))
            Assert.True(DateTime.Now < end);
    }

    private static string Md5(string path) => Convert.ToHexString(MD5.HashData(File.ReadAllBytes(path))).ToLowerInvariant();

    /// <summary>
    /// Settings come from AssemblyMetadata attributes on the test assembly; Single throws when a
    /// key is missing or appears twice.
    /// </summary>
    private static string Setting(string key) =>
        typeof(AppUpdateTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == key).Value!;

    /// <summary>
    /// Writes the updater stand-in to path, signed by a certificate whose name the update service proxy accepts.
    /// </summary>
    private static void Sign(string path) => CodeSigning.Sign(Setting("UpdaterExe"), path);
}
