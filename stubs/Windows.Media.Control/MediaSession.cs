// Stand-in for the OS media session (WinRT Windows.Media.Control, Windows only) that 003's WindowsMusic.cs reads;
// 003 builds it in place of the real API off Windows. The session's state comes from the JSON file named by the
// environment variable NOWPLAYING_SESSION (default: session.json in the working folder), for example
// {"status":"Playing","title":"Song","artist":"Band","start":0,"end":240,"position":90} with times in seconds and a
// status among Closed, Opened, Changing, Stopped, Playing, Paused. No file: no current session. A change of the file
// raises the change events of the manager and of the session.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Windows.Media.Control;

public enum GlobalSystemMediaTransportControlsSessionPlaybackStatus { Closed, Opened, Changing, Stopped, Playing, Paused }

public record GlobalSystemMediaTransportControlsSessionPlaybackInfo(GlobalSystemMediaTransportControlsSessionPlaybackStatus PlaybackStatus);

public record GlobalSystemMediaTransportControlsSessionMediaProperties(string Title, string Artist);

public record GlobalSystemMediaTransportControlsSessionTimelineProperties(TimeSpan StartTime, TimeSpan EndTime, TimeSpan Position);

internal record SessionState(GlobalSystemMediaTransportControlsSessionPlaybackStatus Status, string Title, string Artist,
    double Start, double End, double Position);

public class GlobalSystemMediaTransportControlsSessionManager
{
    private static readonly string SessionFile = Path.GetFullPath(Environment.GetEnvironmentVariable("NOWPLAYING_SESSION") ?? "session.json");
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };
    private FileSystemWatcher _watcher;
    private GlobalSystemMediaTransportControlsSession _session;

    public event Action<GlobalSystemMediaTransportControlsSessionManager, object> CurrentSessionChanged;

    public static Task<GlobalSystemMediaTransportControlsSessionManager> RequestAsync()
    {
        var manager = new GlobalSystemMediaTransportControlsSessionManager();
        manager.Reload();
        manager._watcher = new FileSystemWatcher(Path.GetDirectoryName(SessionFile), Path.GetFileName(SessionFile));
        manager._watcher.Changed += (_, _) => manager.Reload();
        manager._watcher.Created += (_, _) => manager.Reload();
        manager._watcher.Deleted += (_, _) => manager.Reload();
        manager._watcher.Renamed += (_, _) => manager.Reload();
        manager._watcher.EnableRaisingEvents = true;
        return Task.FromResult(manager);
    }

    public GlobalSystemMediaTransportControlsSession GetCurrentSession() => _session;

    private void Reload()
    {
        lock (this)
        {
            SessionState state;
            try
            {
                state = File.Exists(SessionFile) ? JsonSerializer.Deserialize<SessionState>(File.ReadAllText(SessionFile), Options) : null;
            }
            catch (Exception)
            {
                // A file caught half-written; the write that completes it raises another change.
                return;
            }

            if (state != null && _session != null)
            {
                _session.Update(state);
                return;
            }
            if (state == null && _session == null)
                return;
            _session = state == null ? null : new GlobalSystemMediaTransportControlsSession(state);
            CurrentSessionChanged?.Invoke(this, null);
        }
    }
}

public class GlobalSystemMediaTransportControlsSession
{
    private SessionState _state;

    internal GlobalSystemMediaTransportControlsSession(SessionState state) => _state = state;

    public event Action<GlobalSystemMediaTransportControlsSession, object> PlaybackInfoChanged;
    public event Action<GlobalSystemMediaTransportControlsSession, object> MediaPropertiesChanged;
    public event Action<GlobalSystemMediaTransportControlsSession, object> TimelinePropertiesChanged;

    public GlobalSystemMediaTransportControlsSessionPlaybackInfo GetPlaybackInfo() => new(_state.Status);

    public Task<GlobalSystemMediaTransportControlsSessionMediaProperties> TryGetMediaPropertiesAsync() =>
        Task.FromResult(new GlobalSystemMediaTransportControlsSessionMediaProperties(_state.Title, _state.Artist));

    public GlobalSystemMediaTransportControlsSessionTimelineProperties GetTimelineProperties() =>
        new(TimeSpan.FromSeconds(_state.Start), TimeSpan.FromSeconds(_state.End), TimeSpan.FromSeconds(_state.Position));

    internal void Update(SessionState state)
    {
        var old = _state;
        _state = state;
        if (old.Status != state.Status)
            PlaybackInfoChanged?.Invoke(this, null);
        if (old.Title != state.Title || old.Artist != state.Artist)
            MediaPropertiesChanged?.Invoke(this, null);
        if (old.Start != state.Start || old.End != state.End || old.Position != state.Position)
            TimelinePropertiesChanged?.Invoke(this, null);
    }
}
