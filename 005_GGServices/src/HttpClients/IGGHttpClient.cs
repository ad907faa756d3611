using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace GG.Services.HttpClients
{
    /// <summary>
    /// HTTP client used for GG calls.
    /// </summary>
    public interface IGGHttpClient
    {
        Task<HttpResponseMessage> PostAsync(Uri requestUri, HttpContent? content = null);

        Task<HttpResponseMessage> PutAsync(Uri requestUri, HttpContent? content = null);

        /// <summary>
        /// Performs an asynchronous HTTP GET operation with built-in retry logic.
        /// </summary>
        /// <param name="requestUri">The request URI.</param>
        /// <returns>
        /// A task representing the asynchronous operation, containing
        /// the <see cref="HttpResponseMessage"/> returned from the server.
        /// </returns>
        Task<HttpResponseMessage> GetAsync(Uri requestUri);

        /// <summary>
        /// Performs a single asynchronous HTTP GET attempt with no retry logic.
        /// </summary>
        /// <param name="requestUri">The URI of the endpoint to request.</param>
        /// <returns>
        /// A task representing the asynchronous operation. The task's result
        /// contains the <see cref="HttpResponseMessage"/> returned from the server.
        /// </returns>
        Task<HttpResponseMessage> GetAsyncWithoutRetry(Uri requestUri);

        /// <summary>
        /// Deletes the given resource.
        /// </summary>
        Task<HttpResponseMessage> DeleteAsync(Uri requestUri);
    }
}
