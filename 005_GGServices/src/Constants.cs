/*
 * Holds shared strings: sub-app identifiers, a GameSense name, an app key store key, HTTP client
 * names, and relative endpoint paths on the old GG server. The fields are static readonly rather
 * than const, so they cannot be used as switch case labels or attribute arguments.
 */
namespace GG.Services
{
    public static class Constants
    {
        public static class SubApps
        {
            /// <summary>
            /// Compared by exact, case-sensitive string match against names read from message data.
            /// PerformanceCoachService, for example, uses OLD_GG readiness as its restart cue.
            /// </summary>
            public static readonly string OLD_GG = "oldGG";
            public static readonly string ENGINE = "engine";
            /// <summary>
            /// SubApps.GG is "gg" while AppKeyStoreKeys.GG is "GG"; PerformanceCoachService uses
            /// SubApps.GG as the app key store app.
            /// </summary>
            public static readonly string GG = "gg";
            public static readonly string PERFORMANCE_COACH = "performanceCoach";
            public static readonly string QUICKSET = "quickset";
        }

        public static class GameSense
        {
            public static readonly string GAMESENSE = "gamesense";
        }

        public static class AppKeyStoreKeys
        {
            public static readonly string GG = "GG";
        }

        public static class HttpClients
        {
            /// <summary>
            /// Client names of the kind that IHttpClientRepository registers and resolves by name.
            /// </summary>
            public static readonly string REMOTE_HTTP_CLIENT_NAME = "RemoteHttpClient";
            public static readonly string GG_HTTP_CLIENT_NAME = "GGHttpClient";
        }

        public static class OldGGEndpoints
        {
            /// <summary>
            /// Arguments are inserted as given. For example, GetShowOverlayUri("performanceCoach",
            /// "overlayPerformanceCoachEnabled") yields
            /// "/overlays/performanceCoach/overlayPerformanceCoachEnabled/show".
            /// </summary>
            public static string GetKeyboardShortcutResetUri(int id) => $"/keyboardShortcuts/{id}/reset";
            public static string GetSubAppFeatureUri(string featureName) => $"/features/{featureName}";
            public static string GetOverlayProductUri(string productName) => $"/overlays/{productName}";
            public static string GetOverlayUri(string productName, string overlayName) => $"/overlays/{productName}/{overlayName}";
            public static string GetShowOverlayUri(string productName, string overlayName) => $"/overlays/{productName}/{overlayName}/show";
            public static string GetShowFeedbackOverlayUri(string productName, string overlayName) => $"/overlays/{productName}/{overlayName}/showFeedback";

            /// <summary>
            /// Fixed relative paths; SCANNED_GAMES_URI is the only one with a version segment.
            /// </summary>
            public static readonly string ANALYTICS_TRACK_URI = "/analytics/track";
            public static readonly string SHUTDOWN_URI = "/shutdown";
            public static readonly string OVERLAYS_URI = "/overlays";
            public static readonly string KEYBOARD_SHORTCUTS_URI = "/keyboardShortcuts";
            public static readonly string SCANNED_GAMES_URI = "/v1/scannedGames";
        }
    }
}
