/*
 * Exits if another instance holds the mutex; otherwise it starts the health check and awaits the
 * media monitor. Ctrl+C and the health check share one CancellationTokenSource, and cancelling it
 * ends the monitor's send loop and Main.
 */
using now_playing.Utils;

namespace now_playing;

class Program
{
    static async Task Main(string[] args)
    {
        if (!SingleInstance.IsSingleInstance())
        {
            Console.WriteLine("Audio Monitoring App Already launched, STOPPING");
            return;
        }
        var cancellationTokenSource = new CancellationTokenSource();
        Console.CancelKeyPress += (sender, e) =>
        {
            cancellationTokenSource.Cancel();
            // Keeps the process from terminating at once, so the loops see the cancellation.
            e.Cancel = true;
        };

        var ggHealthCheck = new GGHealthCheck();
        // Not awaited: it runs on the thread pool next to the monitor.
        ggHealthCheck.StartAsync(cancellationTokenSource);
        
        var windowsMusic = new WindowsMusic();
        await windowsMusic.InitializeAsync(cancellationTokenSource.Token);
    }
}
