using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace GG.Services.HttpClients
{
    /// <summary>
    /// HTTP client of one local server: relative URIs are resolved against its base address.
    /// </summary>
    public class GGHttpClient : IGGHttpClient
    {
        private const int GetAttempts = 5;
        private static readonly TimeSpan s_retryDelay = TimeSpan.FromSeconds(1);

        private readonly HttpClient _httpClient;

        public GGHttpClient(HttpClient httpClient)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        public Task<HttpResponseMessage> PostAsync(Uri requestUri, HttpContent? content = null) =>
            _httpClient.PostAsync(requestUri, content);

        public Task<HttpResponseMessage> PutAsync(Uri requestUri, HttpContent? content = null) =>
            _httpClient.PutAsync(requestUri, content);

        /// <summary>
        /// Tries again, a second apart, while the server can't be reached or answers with a server error; the last
        /// attempt's answer or failure is the result.
        /// </summary>
        public async Task<HttpResponseMessage> GetAsync(Uri requestUri)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    var response = await _httpClient.GetAsync(requestUri).ConfigureAwait(false);
                    if ((int)response.StatusCode < 500 || attempt == GetAttempts)
                    {
                        return response;
                    }
                    response.Dispose();
                }
                catch (HttpRequestException) when (attempt < GetAttempts)
                {
                }
                await Task.Delay(s_retryDelay).ConfigureAwait(false);
            }
        }

        public Task<HttpResponseMessage> GetAsyncWithoutRetry(Uri requestUri) => _httpClient.GetAsync(requestUri);

        public Task<HttpResponseMessage> DeleteAsync(Uri requestUri) => _httpClient.DeleteAsync(requestUri);
    }
}
