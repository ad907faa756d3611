/*
 * Starts GameSense.dll on a loopback port chosen by the OS, reads the address it logs and writes
 * it into coreProps.json, then starts NowPlaying.dll with NOWPLAYING_SESSION pointing at a temp
 * JSON file that the tests rewrite to drive the app. Each started process's standard output is
 * captured line by line with arrival times in a Run, and the tests poll the GameSense lines to see
 * what the app sent. The tests write the session and start GameSense before NowPlaying.dll, so
 * coreProps.json holds that run's address when the app starts. Dispose kills any process still
 * running and deletes the session file.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.Json;

namespace NowPlaying.Tests;

/// <summary>
/// Runs 003 as a process against the GameSense stand-in and the media-session stand-in. 003 reads coreProps.json
/// under the common application data folder (/usr/share on Linux, so these tests run as root) and runs one instance
/// at a time, so these tests run one after the other.
/// </summary>
public class NowPlayingTests : IDisposable
{
    /// <summary>
    /// Shared by every test and overwritten by each StartGameSense call; Dispose leaves it in
    /// place.
    /// </summary>
    private static readonly string CoreProps = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
        "SteelSeries", "SteelSeries Engine 3", "coreProps.json");
    /// <summary>
    /// Unique per test-class instance and passed to every started process through
    /// NOWPLAYING_SESSION.
    /// </summary>
    private readonly string _session = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
    private readonly List<Run> _runs = new();

    private class Run
    {
        public Process Process;
        /// <summary>
        /// Filled on the output-event thread while the test thread reads it; the time stamps back
        /// the timing assertions.
        /// </summary>
        public readonly ConcurrentQueue<(DateTime At, string Line)> Lines = new();

        /// <summary>
        /// Returns a snapshot, so lines that arrive later are not in the returned list.
        /// </summary>
        public List<(DateTime At, string Line)> Find(string prefix) => Lines.Where(l => l.Line.StartsWith(prefix)).ToList();

        public string WaitFor(Func<string, bool> match, int seconds)
        {
            // Every 100 ms rescans all lines received so far, including ones that arrived before
            // the call, and returns the first match in arrival order.
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
                foreach (var (_, line) in Lines)
                    if (match(line))
                        return line;
            // The timeout message carries every captured line, one per line, to show what did
            // arrive.
            throw new TimeoutException(string.Join("\n", Lines.Select(l => l.Line)));
        }

        public void WaitForExit(int seconds)
        {
            Assert.True(Process.WaitForExit(seconds * 1000));
            // The untimed wait also waits for the redirected output to be read to its end, so
            // Lines is complete when it returns.
            Process.WaitForExit();
        }
    }

    private Run Start(string dll, params string[] args)
    {
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, dll));
        args.ToList().ForEach(info.ArgumentList.Add);
        info.Environment["NOWPLAYING_SESSION"] = _session;
        var run = new Run { Process = new Process { StartInfo = info } };
        // A null Data marks the end of the stream and is not queued.
        run.Process.OutputDataReceived += (_, e) =>
        {
            if (e.Data != null)
                run.Lines.Enqueue((DateTime.Now, e.Data));
        };
        run.Process.Start();
        run.Process.BeginOutputReadLine();
        // Recorded so Dispose can kill it if the test leaves it running.
        _runs.Add(run);
        return run;
    }

    private Run StartGameSense()
    {
        var gameSense = Start("GameSense.dll", "--urls", "http://127.0.0.1:0");
        var listening = gameSense.WaitFor(l => l.Contains("Now listening on: "), 30);
        Directory.CreateDirectory(Path.GetDirectoryName(CoreProps)!);
        File.WriteAllText(CoreProps, JsonSerializer.Serialize(new { address = new Uri(listening.Split(": ")[1]).Authority }));
        return gameSense;
    }

    private void WriteSession(string status, string title, int position) =>
        File.WriteAllText(_session, JsonSerializer.Serialize(new { status, title, artist = "Band", start = 0, end = 200, position }));

    public void Dispose()
    {
        foreach (var run in _runs.Where(r => !r.Process.HasExited))
        {
            // Kill(true) also ends the process's child processes.
            run.Process.Kill(true);
            run.Process.WaitForExit();
        }
        File.Delete(_session);
    }

    [Fact]
    public void Registers_then_sends_the_playing_track_and_follows_the_session()
    {
        WriteSession("Playing", "A rather long title", 50);
        var gameSense = StartGameSense();
        Start("NowPlaying.dll");

        var first = gameSense.WaitFor(l => l.StartsWith("game_event "), 30);
        Assert.Contains("\"event\":\"PLAYING\"", first);
        Assert.Contains("\"artist\":\"Band\",\"percent\":25", first);
        var title = JsonDocument.Parse(first["game_event ".Length..]).RootElement.GetProperty("data").GetProperty("frame").GetProperty("title").GetString();
        // Passes only if the sent title is a substring of the title repeated with eight spaces
        // between copies.
        Assert.Contains(title, "A rather long title        A rather long title        ");

        WriteSession("Playing", "Next", 100);
        gameSense.WaitFor(l => l.Contains("\"title\":\"Next\",\"artist\":\"Band\",\"percent\":50"), 10);
        Assert.Contains("\"game\":\"NOW_PLAYING\",\"game_display_name\":\"NowPlaying\"", Assert.Single(gameSense.Find("game_metadata ")).Line);
        var bound = gameSense.Find("bind_game_event ").Select(l => JsonDocument.Parse(l.Line["bind_game_event ".Length..]).RootElement.GetProperty("event").GetString());
        // Sorted before comparing, so the order in which the six events are bound is not checked.
        Assert.Equal(new[] { "CHANGING", "CLOSED", "OPENED", "PAUSED", "PLAYING", "STOPPED" }, bound.Order());
    }

    [Fact]
    public void Sends_a_paused_track_for_30_seconds_and_a_closed_session_never()
    {
        WriteSession("Closed", "Song", 10);
        var gameSense = StartGameSense();
        Start("NowPlaying.dll");
        gameSense.WaitFor(l => l.StartsWith("ping"), 30);
        // A ping shows the app is reaching GameSense; two more seconds without a game_event show a
        // Closed session sends nothing.
        Thread.Sleep(2000);
        Assert.Empty(gameSense.Find("game_event "));

        WriteSession("Paused", "Song", 10);
        gameSense.WaitFor(l => l.StartsWith("game_event "), 10);
        Thread.Sleep(33000);
        var paused = gameSense.Find("game_event ");
        Assert.All(paused, l => Assert.Contains("\"event\":\"PAUSED\"", l.Line));
        // The PAUSED events must span about 30 seconds, and none may arrive in the last 2 seconds
        // of the 33-second wait.
        Assert.InRange((paused[^1].At - paused[0].At).TotalSeconds, 28.5, 30.5);
        Assert.True(DateTime.Now - paused[^1].At > TimeSpan.FromSeconds(2));
    }

    [Fact]
    public void Says_so_and_ends_when_GameSense_is_gone()
    {
        // Killed right after coreProps.json is written, so the address the app reads has nothing
        // listening on it.
        StartGameSense().Process.Kill();
        WriteSession("Playing", "Song", 10);
        var app = Start("NowPlaying.dll");

        app.WaitForExit(40);
        Assert.Contains(app.Lines, l => l.Line == "Can't reach GG API, Stoping");
        Assert.Equal(19, app.Find("Can't reach GG API attempt number").Count);
    }

    [Fact]
    public void A_second_instance_says_the_first_is_running_and_ends()
    {
        WriteSession("Playing", "Song", 10);
        var gameSense = StartGameSense();
        var first = Start("NowPlaying.dll");
        gameSense.WaitFor(l => l.StartsWith("game_metadata "), 30);

        var second = Start("NowPlaying.dll");
        second.WaitForExit(30);
        Assert.Equal("Audio Monitoring App Already launched, STOPPING", Assert.Single(second.Lines).Line);
        Assert.False(first.Process.HasExited);
    }
}
