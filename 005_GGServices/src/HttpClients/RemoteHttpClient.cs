using System.Net;
using System.Net.Http.Headers;

namespace GG.Services.HttpClients
{
    /// <summary>
    /// HTTP client for remote servers. A download continues a partial file with a Range request and
    /// reports its progress in percent of the whole file.
    /// </summary>
    public class RemoteHttpClient : IRemoteHttpClient
    {
        private readonly HttpClient _httpClient = new();

        public Task<HttpResponseMessage> GetAsync(Uri uri) => _httpClient.GetAsync(uri);

        public async Task<long> ResumeDownload(Uri uri, string path, IProgress<int>? progress)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            var existing = File.Exists(path) ? new FileInfo(path).Length : 0;
            using var request = new HttpRequestMessage(HttpMethod.Get, uri);
            if (existing > 0)
            {
                request.Headers.Range = new RangeHeaderValue(existing, null);
            }

            using var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
            // Nothing lies past the bytes already there: the file is whole.
            if (response.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
            {
                progress?.Report(100);
                return existing;
            }

            response.EnsureSuccessStatusCode();
            // A server that ignores the range sends the whole file again.
            if (response.StatusCode != HttpStatusCode.PartialContent)
            {
                existing = 0;
            }

            var total = existing + (response.Content.Headers.ContentLength ?? 0);
            await using var source = await response.Content.ReadAsStreamAsync();
            await using var file = new FileStream(path, existing > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write);
            var buffer = new byte[81920];
            var lastPercent = -1;
            int read;
            while ((read = await source.ReadAsync(buffer)) > 0)
            {
                await file.WriteAsync(buffer.AsMemory(0, read));
                var percent = total > 0 ? (int)(file.Length * 100 / total) : 0;
                if (percent != lastPercent)
                {
                    lastPercent = percent;
                    progress?.Report(percent);
                }
            }

            return file.Length;
        }
    }
}
