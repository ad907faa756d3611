/*
 * Reads and writes keyboard shortcuts on the old GG sub-app through its registered HTTP client,
 * waiting synchronously on each request. GetById fetches the whole list and picks one entry,
 * Assign sends a shortcut with PUT, and ResetById posts to the shortcut's reset address. GetById
 * and ResetById log failures and return null or false, while Assign lets every exception reach its
 * caller.
 */
using System.Net.Http.Json;
using GG.Services.HttpClients;
using SteelSeries.GG.Logging;

namespace GG.Services.KeyboardShortcuts;

/// <summary>
/// The keyboard shortcuts kept by old GG, read and written over its HTTP server.
/// </summary>
public class KeyboardShortcutsService : IKeyboardShortcutsService
{
    private readonly IHttpClientRepository _httpClientRepository;
    private readonly ILogger _logger;

    public KeyboardShortcutsService(IHttpClientRepository httpClientRepository, ILogger logger)
    {
        _httpClientRepository = httpClientRepository ?? throw new ArgumentNullException(nameof(httpClientRepository));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Null when old GG doesn't know the shortcut or can't be asked.
    /// </summary>
    public KeyboardShortcut? GetById(int id)
    {
        try
        {
            // One attempt only, instead of up to five a second apart as with
            // GGHttpClient.GetAsync.
            using var response = OldGGClient().GetAsyncWithoutRetry(new Uri(Constants.OldGGEndpoints.KEYBOARD_SHORTCUTS_URI, UriKind.Relative)).GetAwaiter().GetResult();
            response.EnsureSuccessStatusCode();
            var shortcuts = response.Content.ReadFromJsonAsync<List<KeyboardShortcut>>().GetAwaiter().GetResult();
            // A JSON null list or a missing Id gives null; when Ids repeat, the first entry wins.
            return shortcuts?.FirstOrDefault(s => s.Id == id);
        }
        catch (Exception exception)
        {
            _logger.Error($"error getting keyboard shortcut {id} from old GG: {exception.Message}");
            return null;
        }
    }

    public void Assign(KeyboardShortcut shortcut)
    {
        using var response = OldGGClient().PutAsync(new Uri(Constants.OldGGEndpoints.KEYBOARD_SHORTCUTS_URI, UriKind.Relative),
            JsonContent.Create(shortcut)).GetAwaiter().GetResult();
        response.EnsureSuccessStatusCode();
    }

    public bool ResetById(int id)
    {
        try
        {
            // Posted with no body, to an address built from the id.
            using var response = OldGGClient().PostAsync(new Uri(Constants.OldGGEndpoints.GetKeyboardShortcutResetUri(id), UriKind.Relative))
                .GetAwaiter().GetResult();
            response.EnsureSuccessStatusCode();
            return true;
        }
        catch (Exception exception)
        {
            _logger.Error($"error resetting keyboard shortcut {id} in old GG: {exception.Message}");
            return false;
        }
    }

    /// <summary>
    /// Resolved on every call, so a client registered later is picked up; the throw is caught in
    /// GetById and ResetById but not in Assign.
    /// </summary>
    private IGGHttpClient OldGGClient() =>
        _httpClientRepository.Resolve(Constants.SubApps.OLD_GG) ?? throw new InvalidOperationException("old GG http client is not registered");
}
