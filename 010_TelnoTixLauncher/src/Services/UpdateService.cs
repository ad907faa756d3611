/*
 * Fetches the list of available downloads from an endpoint chosen by the app's auth environment,
 * with the launch mode and launcher version added as query parameters. The JSON response is logged
 * and deserialized. Any failure, including an unknown environment, is logged as critical and
 * becomes a null result. HasUpdatesAvailable wraps the same call and treats null as no updates.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TelnoTix.Launcher.API;
using TelnoTix.Launcher.Enums;
using TelnoTix.Launcher.Utilities;
using Flurl;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace TelnoTix.Launcher.Services
{
    public class UpdateService : IUpdateService, IDisposable
    {
        private readonly ILogger<UpdateService> _logger;
        private readonly HttpClient _httpClient;

        public UpdateService(ILogger<UpdateService> logger, HttpClient httpClient)
        {
            _logger = logger;
            _httpClient = httpClient;
        }

        /// <inheritdoc />
        public async Task<bool> HasUpdatesAvailable()
        {
            var availableUpdates = await GetAvailableUpdatesAsync();
            // A null response or null Downloads makes the lifted int? comparison false rather than
            // throwing.
            return availableUpdates?.Downloads?.Count > 0;
        }

        /// <inheritdoc />
        public async Task<GetAvailableUpdatesResponse> GetAvailableUpdatesAsync(CancellationToken cancellationToken = default)
        {
            // Cancellation through the token also lands in this catch, so a cancelled request
            // returns null.
            try
            {
                // NullValueHandling.Remove drops a parameter whose value is null instead of
                // sending it empty.
                var endpoint = GetDownloadItemsEndpoint()
                    .AppendQueryParam("mode", AppUtility.LaunchOptions.Mode, nullValueHandling: Flurl.NullValueHandling.Remove)
                    .AppendQueryParam("launcher", AppUtility.GetLauncherVersion(), nullValueHandling: Flurl.NullValueHandling.Remove)
                    .ToUri();
                
                _logger.LogInformation($"Getting available updates from: {endpoint}");
                return await GetDataAsync<GetAvailableUpdatesResponse>(endpoint, cancellationToken);
            }
            catch (Exception e)
            {
                _logger.LogCritical(e, "Failed to get available updates.");
                return null;
            }
        }

        private async Task<T> GetDataAsync<T>(Uri endpoint, CancellationToken cancellationToken = default)
        {
            // The body is read and deserialized whatever the HTTP status code is.
            var httpResponseMessage = await _httpClient.GetAsync(endpoint, cancellationToken);
            var json = await httpResponseMessage.Content.ReadAsStringAsync();
            _logger.LogInformation($"Response from {endpoint}: {json}");
            // Ignore skips JSON nulls, so the affected properties keep their initial values
            // instead of being set to null.
            return JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings
            {
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
            });
        }

        private static string GetDownloadItemsEndpoint()
        {
            var authEnvironment = AppUtility.GetAuthEnvironment();
            // Only the three known environments map to an endpoint. Any other value throws, and
            // GetAvailableUpdatesAsync turns that into a null result.
            return authEnvironment switch
            {
                AppEnvironment.Production => "https://back-office.launcher-backend.example/api/downloads/gg",
                AppEnvironment.Staging => "https://staging-back-office.launcher-backend.example/api/downloads/gg",
                AppEnvironment.Development => "https://dev-back-office.launcher-backend.example/api/downloads/gg",
                _ => throw new ArgumentOutOfRangeException($"There is no environment called: {authEnvironment}!")
            };
        }

        public void Dispose()
        {
            _httpClient?.Dispose();
        }
    }
}
