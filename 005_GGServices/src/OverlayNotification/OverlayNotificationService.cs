/*
 * Forwards overlay register, query, update and show requests as HTTP calls to the OLD_GG sub-app
 * and blocks until each response arrives. Each public method picks an endpoint from
 * Constants.OldGGEndpoints and hands it to ForwardGet, ForwardPut or ForwardPost. Each of these
 * helpers first resolves the sub-app's client through TryResolveOldGGClient. GET responses are
 * read into private wrapper records keyed by a JSON property name, then copied into the public
 * models. Every failure is logged and reaches the caller as an exception; nothing is retried or
 * replaced by a default.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using GG.Models.OverlayNotification;
using GG.Services.HttpClients;
using GG.Services.SubApps;
using SteelSeries.GG.Logging;

namespace GG.Services.OverlayNotification;

public class OverlayNotificationService : IOverlayNotificationService
{
    readonly IHttpClientRepository _httpClientRepository;
    readonly ILogger _logger;
    readonly ISubAppsService _subAppsService;

    public OverlayNotificationService(IHttpClientRepository httpClientRepository,
            ILogger logger,
            ISubAppsService subAppsService)
    {
        _httpClientRepository = httpClientRepository ?? throw new ArgumentNullException(nameof(httpClientRepository));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _subAppsService = subAppsService ?? throw new ArgumentNullException(nameof(subAppsService));
    }

    public void RegisterOverlays(RegisterOverlayPayload payload) =>
        ForwardPost(Constants.OldGGEndpoints.OVERLAYS_URI, payload, "Register overlays");

    /// <summary>
    /// Expects a body shaped like {"get_overlay_settings": {...}}. Only Settings and
    /// ProductSettings of the inner object are copied into the returned model.
    /// </summary>
    public Overlays GetAllOverlays()
    {
        var raw = ForwardGet<RawOverlaysResponse>(Constants.OldGGEndpoints.OVERLAYS_URI, "Get all overlays");

        return new Overlays
        {
            Settings = raw.Data.Settings,
            ProductSettings = raw.Data.ProductSettings
        };
    }

    public ProductOverlays GetAllOverlaysByProduct(string productName)
    {
        // The product name becomes part of the endpoint path. The inner ProductOverlays is copied
        // into a new instance carrying Settings and SubAppOverlaysEnabled.
        var raw = ForwardGet<RawProductOverlaysResponse>(Constants.OldGGEndpoints.GetOverlayProductUri(productName),
            $"Get overlays for product '{productName}'");

        return new ProductOverlays
        {
            Settings = raw.Data.Settings,
            SubAppOverlaysEnabled = raw.Data.SubAppOverlaysEnabled
        };
    }

    public void UpdateOverlayByProduct(string productName, OverlaySettingsPayload payload) =>
        ForwardPut(Constants.OldGGEndpoints.GetOverlayProductUri(productName), payload, $"Update overlays for product '{productName}'");

    public void UpdateOverlayByName(string productName, string overlayName, OverlaySettingsPayload payload) =>
        ForwardPut(Constants.OldGGEndpoints.GetOverlayUri(productName, overlayName), payload, $"Update overlay '{overlayName}' for product '{productName}'");

    public void ShowOverlayByName(string productName, string overlayName, ShowOverlayPayload payload) =>
        ForwardPost(Constants.OldGGEndpoints.GetShowOverlayUri(productName, overlayName), payload, $"Show overlay '{overlayName}' for product '{productName}'");

    public void ShowFeedbackOverlayByName(string productName, string overlayName, ShowFeedbackOverlayPayload payload) =>
        ForwardPost(Constants.OldGGEndpoints.GetShowFeedbackOverlayUri(productName, overlayName), payload, $"Show feedback overlay '{overlayName}' for product '{productName}'");

    /// <summary>
    /// These records unwrap the single top-level key the response nests its data under.
    /// JsonPropertyName is needed because the default serializer matches names case-sensitively
    /// against the C# property name.
    /// </summary>
    private sealed record RawOverlaysResponse
    {
        [JsonPropertyName("get_overlay_settings")]
        public OverlaySettingsData? Data { get; init; }
    }

    private sealed record RawProductOverlaysResponse
    {
        [JsonPropertyName("get_product_overlays_settings")]
        public ProductOverlays? Data { get; init; }
    }

    private TResponse ForwardGet<TResponse>(string endpoint, string actionDescription)
    {
        // This check sits outside the try, so an unavailable client is logged once here and not
        // again by the catch. It surfaces as InvalidOperationException, unlike the
        // HttpRequestException and JsonException used for later failures.
        if (!TryResolveOldGGClient(out var client))
        {
            var message = "Old GG is not running or unreachable.";
            _logger.Error(message);
            throw new InvalidOperationException(message);
        }

        try
        {
            // Endpoints must be relative. An absolute string makes the Uri constructor throw
            // UriFormatException, which the catch logs and rethrows.
            var response = client.GetAsync(new Uri(endpoint, UriKind.Relative)).Result;
            // The body is read before the status check so that error bodies can go into both the
            // log and the exception message.
            var responseContent = response.Content.ReadAsStringAsync().Result;

            if (!response.IsSuccessStatusCode)
            {
                // The log shows the status as its enum name and the exception shows it as a
                // number, for example NotFound and 404.
                _logger.Error($"Non-success status code {response.StatusCode} while forwarding overlay GET request: {actionDescription}. Body: {responseContent}");
                throw new HttpRequestException(
                    $"Old GG returned {(int)response.StatusCode} for GET {endpoint}: {responseContent}");
            }

            var deserializedResponse = JsonSerializer.Deserialize<TResponse>(responseContent);
            // Deserialize returns null when the body is the JSON literal null, and that case is
            // turned into a JsonException here.
            if (deserializedResponse == null)
            {
                _logger.Error($"Failed to deserialize overlay GET response into {typeof(TResponse).Name}: {actionDescription}. Body: {responseContent}");
                throw new JsonException($"Failed to deserialize response into {typeof(TResponse).Name}.");
            }

            return deserializedResponse;
        }
        catch (Exception ex)
        {
            // Exceptions thrown inside the try, including the two above, are logged a second time
            // here. throw; rethrows without resetting the stack trace.
            _logger.Error(ex, $"Error while forwarding overlay GET request to old GG: {actionDescription}");
            throw;
        }
    }

    private void ForwardPut(string endpoint, object payload, string actionDescription)
    {
        if (!TryResolveOldGGClient(out var client))
        {
            var message = "Old GG is not running or unreachable.";
            _logger.Error(message);
            throw new InvalidOperationException(message);
        }

        try
        {
            // The using declaration disposes the request content when the method leaves the try
            // block, whether it succeeds or throws.
            using var jsonContent = new StringContent(
                JsonSerializer.Serialize(payload),
                Encoding.UTF8,
                "application/json");

            var response = client.PutAsync(new Uri(endpoint, UriKind.Relative), jsonContent).Result;
            var responseContent = response.Content.ReadAsStringAsync().Result;

            if (!response.IsSuccessStatusCode)
            {
                _logger.Error($"Non-success status code {response.StatusCode} while forwarding overlay PUT request: {actionDescription}. Body: {responseContent}");
                throw new HttpRequestException(
                    $"Old GG returned {(int)response.StatusCode} for PUT {endpoint}: {responseContent}");
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Error while forwarding overlay PUT request to old GG: {actionDescription}");
            throw;
        }
    }

    private void ForwardPost(string endpoint, object? payload, string actionDescription)
    {
        if (!TryResolveOldGGClient(out var client))
        {
            var message = "Old GG is not running or unreachable.";
            _logger.Error(message);
            throw new InvalidOperationException(message);
        }

        try
        {
            // A null payload sends the POST with no body, rather than the text "null" that
            // serializing null would produce.
            StringContent? jsonContent = payload is null
                ? null
                : new StringContent(
                    JsonSerializer.Serialize(payload),
                    Encoding.UTF8,
                    "application/json");

            // A using declaration accepts a null value, so nothing is disposed when there is no
            // body.
            using var content = jsonContent;
            var response = client.PostAsync(new Uri(endpoint, UriKind.Relative), jsonContent!).Result;
            var responseContent = response.Content.ReadAsStringAsync().Result;

            if (!response.IsSuccessStatusCode)
            {
                _logger.Error($"Non-success status code {response.StatusCode} while forwarding overlay POST request: {actionDescription}. Body: {responseContent}");
                throw new HttpRequestException(
                    $"Old GG returned {(int)response.StatusCode} for POST {endpoint}: {responseContent}");
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Error while forwarding overlay POST request to old GG: {actionDescription}");
            throw;
        }
    }

    private bool TryResolveOldGGClient(out IGGHttpClient ggClient)
    {
        // The out value is assigned first because every return path must set it. Callers use it
        // only when true is returned.
        ggClient = default!;

        // The running state is checked before a client is resolved. This case logs at Debug, while
        // a missing client logs at Error.
        if (!_subAppsService.IsSubAppRunning(Constants.SubApps.OLD_GG))
        {
            _logger.Debug("Old GG is not running, overlay notification request forwarding aborted.");
            return false;
        }

        var client = _httpClientRepository.Resolve(Constants.SubApps.OLD_GG);
        if (client == null)
        {
            _logger.Error("GG Http client is null when trying to send overlay notification request.");
            return false;
        }

        ggClient = client;
        return true;
    }
}
