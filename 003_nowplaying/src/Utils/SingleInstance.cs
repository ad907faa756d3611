/*
 * A named mutex tells whether this is the first instance. The static field keeps the mutex alive,
 * and later calls return the first answer.
 */
namespace now_playing.Utils;

public class SingleInstance
{
    private const string NowPlayingMutex = "steelseriesnowplaying-8106CA0F-C2BF-4891-AC23-6F1FCFE4AA13";
    private static Mutex _singleInstanceMutex;
    private static bool _createdNew = false;
    public static bool IsSingleInstance()
    {
        if (_singleInstanceMutex != null) return _createdNew;

        _singleInstanceMutex = new Mutex(true, NowPlayingMutex, out _createdNew);
        return _createdNew;
    }
}
