/*
 * Tracks the system's current media session and feeds its title, artist, status and progress to
 * Gamesense. Windows session events call UpdateCurrentMediaInfos, which writes the shared fields
 * under _musicInfoLock, or calls SetClosedState when anything is missing or fails. SendMediaTask
 * reads those fields every 400 ms on a pool thread. It posts a frame only while playing, or during
 * the first 30 seconds of a pause, and advances both scrolling texts on each post. InitializeAsync
 * wires this up and runs the loop until the token is cancelled.
 */
using NowPlaying.Dto;
using NowPlaying.Utils;
using Windows.Media.Control;

namespace now_playing;

class WindowsMusic
{
    /// <summary>
    /// Static, so all instances share it. It guards _status, _title, _artist and _percentDone
    /// between the event handlers and the send loop.
    /// </summary>
    private static readonly object _musicInfoLock = new object();
    private readonly int _pauseDisplayMaxSeconds = 30;
    private readonly Gamesense _gamesense = new Gamesense();
    private Status _status;
    private TextShifter _artist = new TextShifter();
    private TextShifter _title = new TextShifter();
    private double _percentDone;
    /// <summary>
    /// Time at which the send loop first saw PAUSED. Only a PLAYING tick clears it, so STOPPED or
    /// CLOSED in between does not reset it.
    /// </summary>
    private DateTime? _pauseBegin;
    /// <summary>
    /// The session whose three events are currently subscribed, kept so they can be detached when
    /// the current session changes.
    /// </summary>
    private GlobalSystemMediaTransportControlsSession _previousSession;

    /// <summary>
    /// ApiRegister returns before its posts finish. If the session manager can't be obtained, this
    /// method returns without starting the send loop, and Main ends.
    /// </summary>
    public async Task InitializeAsync(CancellationToken cancellationToken)
    {
        _gamesense.ApiRegister();
        try
        {
            var mediaSessionManager = await GlobalSystemMediaTransportControlsSessionManager.RequestAsync();
            mediaSessionManager.CurrentSessionChanged += CurrentSessionChangedHandler;
            UpdateCurrentSession(mediaSessionManager);
        }
        catch (Exception)
        {
            return;
        }
        await SendMediaTask(cancellationToken);
    }

    private void CurrentSessionChangedHandler(GlobalSystemMediaTransportControlsSessionManager sessionManager, object args)
    {
        UpdateCurrentSession(sessionManager);
    }

    private void UpdateCurrentSession(GlobalSystemMediaTransportControlsSessionManager sessionManager)
    {
        var session = sessionManager.GetCurrentSession();
        // For the same session object nothing needs rebinding, and the handlers are not subscribed
        // twice.
        if (session == _previousSession)
        {
            return;
        }

        if (_previousSession != null)
        {
            // Errors while detaching are ignored, so the switch to the new session still happens.
            try
            {
                _previousSession.PlaybackInfoChanged -= SessionPlaybackInfoChanged;
                _previousSession.MediaPropertiesChanged -= SessionMediaPropertiesChanged;
                _previousSession.TimelinePropertiesChanged -= SessionTimelinePropertiesChanged;
            }
            catch (Exception)
            {
            }

            _previousSession = null;
        }

        if (session != null)
        {
            _previousSession = session;
            // State is read once before subscribing, so it reflects the new session without
            // waiting for that session's first event.
            UpdateCurrentMediaInfos(session);
            session.PlaybackInfoChanged += SessionPlaybackInfoChanged;
            session.MediaPropertiesChanged += SessionMediaPropertiesChanged;
            session.TimelinePropertiesChanged += SessionTimelinePropertiesChanged;
        }
        else
        {
            // With no current session, the shared state is cleared so the loop stops sending.
            SetClosedState();
        }
    }

    private void SessionPlaybackInfoChanged(GlobalSystemMediaTransportControlsSession session, object args)
    {
        UpdateCurrentMediaInfos(session);
    }

    private void SessionMediaPropertiesChanged(GlobalSystemMediaTransportControlsSession session, object args)
    {
        UpdateCurrentMediaInfos(session);
    }

    private void SessionTimelinePropertiesChanged(GlobalSystemMediaTransportControlsSession session, object args)
    {
        UpdateCurrentMediaInfos(session);
    }

    /// <summary>
    /// async void, so each event starts a run that isn't awaited. Runs can overlap across the
    /// awaits below, and whichever reaches the lock last sets the state.
    /// </summary>
    private async void UpdateCurrentMediaInfos(GlobalSystemMediaTransportControlsSession session)
    {
        // status
        if (session == null)
        {
            SetClosedState();
            return;
        }

        GlobalSystemMediaTransportControlsSessionPlaybackInfo sessionInfo;

        try
        {
            sessionInfo = session.GetPlaybackInfo();
        }
        catch (System.Runtime.InteropServices.COMException comEx)
        {
            Console.WriteLine($"{DateTime.Now}: sessionInfo COM Exception: {comEx}");
            SetClosedState();
            return;
        }
        catch (Exception )
        {
            SetClosedState();
            return;
        }

        var playbackStatus = sessionInfo.PlaybackStatus;

        Status status = Status.CLOSED;
        // Closed and any unlisted value clear the state and return. OPENED, CHANGING and STOPPED
        // are stored, but the send loop posts nothing for them.
        switch (playbackStatus)
        {
            case GlobalSystemMediaTransportControlsSessionPlaybackStatus.Closed:
                status = Status.CLOSED;
                SetClosedState();
                return;
            case GlobalSystemMediaTransportControlsSessionPlaybackStatus.Opened:
                status = Status.OPENED;
                break;
            case GlobalSystemMediaTransportControlsSessionPlaybackStatus.Changing:
                status = Status.CHANGING;
                break;
            case GlobalSystemMediaTransportControlsSessionPlaybackStatus.Stopped:
                status = Status.STOPPED;
                break;
            case GlobalSystemMediaTransportControlsSessionPlaybackStatus.Playing:
                status = Status.PLAYING;
                break;
            case GlobalSystemMediaTransportControlsSessionPlaybackStatus.Paused:
                status = Status.PAUSED;
                break;
            default:
                status = Status.CLOSED;
                SetClosedState();
                return;
        }

        GlobalSystemMediaTransportControlsSessionMediaProperties mediaProperties;
        try
        {
            mediaProperties = await session.TryGetMediaPropertiesAsync();
        }
        catch (System.Runtime.InteropServices.COMException comEx)
        {
            Console.WriteLine($"{DateTime.Now}: mediaProperties COM Exception: {comEx}");
            SetClosedState();
            return;
        }
        catch (Exception )
        {
            SetClosedState();
            return;
        }

        // A session can have no media properties yet, for example while its player starts.
        if (mediaProperties == null)
        {
            SetClosedState();
            return;
        }
        
        var startTime = TimeSpan.Zero;
        var endTime = TimeSpan.Zero;
        var position = TimeSpan.Zero;
        // Timeline errors are not fatal: the zeros remain, and since start and end are equal, the
        // progress becomes 0.
        try
        {
            var timelineProperties = session.GetTimelineProperties();
            if (timelineProperties != null)
            {
                startTime = timelineProperties.StartTime;
                endTime = timelineProperties.EndTime;
                position = timelineProperties.Position;
            }
        }
        catch (System.Runtime.InteropServices.COMException comEx)
        {
            Console.WriteLine($"{DateTime.Now}: Timelineproperties COM Exception: {comEx}");
        }
        catch (Exception )
        {
        }

        lock (_musicInfoLock)
        {
            // A shifter is replaced only when its text changes, so updates for the same track keep
            // the scroll position. After SetClosedState, Text() is null, so any non-null title
            // starts a new shifter.
            if (_title.Text() != mediaProperties.Title)
                _title = new TextShifter(mediaProperties.Title);

            if (_artist.Text() != mediaProperties.Artist)
                _artist = new TextShifter(mediaProperties.Artist);
            
            _status = status;
            // TimeSpan division gives a double: start 0, end 200 s and position 50 s give 0.25,
            // which is sent as 25. Equal times would divide by zero, so 0 is used instead.
            if (endTime != startTime)
                _percentDone = (position - startTime) / (endTime - startTime);
            else
                _percentDone = 0;
        }
    }

    /// <summary>
    /// Shifters with no text return null from GetNextShift, but the loop sends nothing while
    /// CLOSED.
    /// </summary>
    private void SetClosedState()
    {
        lock (_musicInfoLock)
        {
            _status = Status.CLOSED;
            _title = new TextShifter();
            _artist = new TextShifter();
            _percentDone = 0;
        }
    }

    /// <summary>
    /// Runs on a pool thread until the token is cancelled. The token is checked only between ticks,
    /// so stopping can take up to 400 ms.
    /// </summary>
    private Task SendMediaTask(CancellationToken cancellationToken)
    {
        return Task.Run(async () =>
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // The lock is held while SendMediaEvent runs. That call returns once
                    // SendRequest reaches its first await, not when the post completes.
                    lock (_musicInfoLock)
                    {
                        if (_status == Status.PLAYING)
                        {
                            _pauseBegin = null;
                            // Each tick advances both shifters by one character, so long text
                            // scrolls one step every 400 ms.
                            _gamesense.SendMediaEvent(_title.GetNextShift(), _artist.GetNextShift(), _status.ToString(), _percentDone);
                        }
                        else if (_status == Status.PAUSED)
                        {
                            DateTime now =  DateTime.Now;
                            if (!_pauseBegin.HasValue)
                                _pauseBegin = now;
                            
                            // A pause is shown only for its first 30 seconds; from 30.0 s on,
                            // nothing is sent until playback resumes.
                            if ((now.Subtract(_pauseBegin.Value).TotalSeconds < _pauseDisplayMaxSeconds))
                                _gamesense.SendMediaEvent(_title.GetNextShift(), _artist.GetNextShift(), _status.ToString(), _percentDone);
                        }
                    }
                    
                }
                catch (Exception)
                {
                }
                
                // Exceptions above are swallowed, so the loop keeps ticking after a failed tick.
                await Task.Delay(400);
            }
        });
    }

}
