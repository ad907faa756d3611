/*
 * Streams an HTTP download into a caller-supplied stream with optional progress, and posts JSON,
 * returning null when the connection fails. DownloadFileAsync hands the Stream CopyToAsync
 * extension a Progress<long> of cumulative bytes. ReportProgress turns each total into an
 * HttpProgress that carries the full size and the timing.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using TelnoTix.Launcher.WebRequest;

namespace TelnoTix.Launcher.Extensions;

public static class HttpClientExtensions
{
    public static async Task DownloadFileAsync(this HttpClient client,
        Uri requestUri, Stream destination, long bufferSize, IProgress<HttpProgress> progress = null)
    {
        var startTime = DateTimeOffset.UtcNow;
        // ResponseHeadersRead returns once the headers arrive, so the body is streamed rather than
        // buffered in memory; a non-success code throws on the next line.
        using var response = await client.GetAsync(requestUri, HttpCompletionOption.ResponseHeadersRead);
        response.EnsureSuccessStatusCode();
        var content = response.Content;

        using var download = await content.ReadAsStreamAsync();
        var contentLength = content.Headers.ContentLength;
        // Without a listener or a Content-Length there is no total to report against, so a plain
        // copy runs.
        if (progress is null || !contentLength.HasValue)
        {
            await download.CopyToAsync(destination);
            return;
        }

        var progressHandler = new Progress<long>(totalBytes => ReportProgress(progress, totalBytes, contentLength, startTime));
        await download.CopyToAsync(destination, bufferSize, progressHandler);
        // A closing report with bytes read equal to the size marks completion, even if no chunk
        // report landed exactly at the end.
        ReportProgress(progress, contentLength, contentLength, startTime);
    }

    private static void ReportProgress(
        IProgress<HttpProgress> progress,
        long? totalBytesRead,
        long? totalDownloadSize,
        DateTimeOffset startTime)
    {
        if (!totalBytesRead.HasValue)
        {
            return;
        }

        if (!totalDownloadSize.HasValue)
        {
            return;
        }

        // StartTime stays at the request start and EndTime is the moment of the report. A listener
        // can derive rate and share from these: 5 MB of 20 MB read two seconds in is 2.5 MB/s and
        // 25%.
        var httpProgress = new HttpProgress
        {
            TotalDownloadSize = totalDownloadSize.Value,
            TotalBytesRead = totalBytesRead.Value,
            StartTime = startTime,
            EndTime = DateTimeOffset.UtcNow
        };
        progress.Report(httpProgress);
    }
    
    /// <summary>
    /// Returns null for a null endpoint or an HttpRequestException. Other exceptions, such as the
    /// cancellation thrown on a timeout, propagate. A non-success status is returned as is, for the
    /// caller to check and dispose.
    /// </summary>
    public static async Task<HttpResponseMessage> PostJson(this HttpClient @this, Uri endpoint, string json)
    {
        if (endpoint is null)
        {
            return null;
        }

        try
        {
            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            return await @this.PostAsync(endpoint, content);
        }
        catch (HttpRequestException)
        {
            return null;
        }
    }
}
