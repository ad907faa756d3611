/*
 * Checks the local API by sending GET ping to the base address from GGApiUtils: every 15 seconds
 * while it answers, and every second after a failure. After 20 consecutive failed pings it cancels
 * the CancellationTokenSource it was given, which Program shares with the media loop, so the app
 * stops. A success during the retries goes back to the 15-second pace, and the count starts over.
 */
using NowPlaying.Utils;

namespace now_playing.Utils;

public class GGHealthCheck : IDisposable
{
    private readonly HttpClient _httpClient;
    private Uri _ggBaseAddress;

    private readonly TimeSpan _pingInterval = TimeSpan.FromSeconds(15);
    private readonly TimeSpan _retryInterval = TimeSpan.FromSeconds(1);
    private readonly int _maxErrorCount = 20;

    public GGHealthCheck()
    {
        // Needs GetGGAddress to return an address; new Uri throws on null, so construction fails
        // if coreProps.json couldn't be read.
        _ggBaseAddress = new Uri(GGApiUtils.GetGGAddress());
        _httpClient = new HttpClient();
    }

    public Task StartAsync(CancellationTokenSource cts)
    {
        return Task.Run(() => RunLoop(cts));
    }

    public void Dispose()
    {
        _httpClient.Dispose();
    }

    /// <summary>
    /// Task.Delay gets no token, so a cancellation is noticed only after the current wait ends,
    /// which can take up to 15 seconds.
    /// </summary>
    private async Task RunLoop(CancellationTokenSource cts)
    {
        while (!cts.IsCancellationRequested)
        {
            if (await IsGGHealthyAsync().ConfigureAwait(false))
            {
                await Task.Delay(_pingInterval).ConfigureAwait(false);
            }
            else
            {
                // The failure that led here counts as the first, so the retry loop needs 19 more
                // to reach 20. The first retry comes at once, and later ones follow a second
                // apart.
                var errorCount = 1;
                while (errorCount < _maxErrorCount && !cts.IsCancellationRequested)
                {
                    if (await IsGGHealthyAsync().ConfigureAwait(false))
                    {
                        await Task.Delay(_pingInterval).ConfigureAwait(false);
                        break;
                    }
                    else
                    {
                        errorCount++;
                        Console.WriteLine($"Can't reach GG API attempt number : {errorCount}");
                        if (errorCount >= _maxErrorCount)
                        {
                            Console.WriteLine("Can't reach GG API, Stoping");
                            // Cancelling the shared source also ends WindowsMusic's send loop, and
                            // with it Main.
                            cts.Cancel();
                            return;
                        }
                    }

                    await Task.Delay(_retryInterval).ConfigureAwait(false);
                }
            }
        }
    }

    /// <summary>
    /// Any non-success status or any exception, such as a refused connection or an HttpClient
    /// timeout, counts as unhealthy.
    /// </summary>
    private async Task<bool> IsGGHealthyAsync()
    {
        // The base address ends with a slash, so ping is appended to it.
        var url = new Uri(_ggBaseAddress, "ping");
        using var request = new HttpRequestMessage(HttpMethod.Get, url);

        try
        {
            using HttpResponseMessage response = await _httpClient.SendAsync(request).ConfigureAwait(false);
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error checking GG API health: {ex}");
            return false;
        }
    }
}
