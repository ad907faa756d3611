using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;

namespace GG.Services.HttpClients
{
    /// <summary>
    /// The named clients of the local servers (sub-apps), each with its base address.
    /// </summary>
    public class HttpClientRepository : IHttpClientRepository
    {
        private readonly ConcurrentDictionary<string, GGHttpClient> _clients = new();

        /// <summary>
        /// A name registered again gets the new address; false when the name is empty.
        /// </summary>
        public bool RegisterHttpClient(string name, Uri uri, bool useAuth) =>
            Register(name, new HttpClient { BaseAddress = uri });

        /// <summary>
        /// The server must present the certificate given as PEM text.
        /// </summary>
        public bool RegisterHttpsClient(string name, Uri uri, string certText, bool useAuth)
        {
            var pinned = X509Certificate2.CreateFromPem(certText);
            var handler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (_, certificate, _, _) =>
                    certificate is not null && certificate.RawData.AsSpan().SequenceEqual(pinned.RawData)
            };
            return Register(name, new HttpClient(handler) { BaseAddress = uri });
        }

        /// <summary>
        /// Null when no client has that name.
        /// </summary>
        public IGGHttpClient? Resolve(string name) => _clients.GetValueOrDefault(name);

        public void UnRegisterClients() => _clients.Clear();

        private bool Register(string name, HttpClient httpClient)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            _clients[name] = new GGHttpClient(httpClient);
            return true;
        }
    }
}
