/*
 * Registers three fire-and-forget overlays for loadout switches with the overlay notification
 * service, then shows one of them when a loadout is deployed. RegisterLoadoutsOverlays sends the
 * three definitions under the GG sub-app with QUICKSET as product name. ShowLoadoutDeployedOverlay
 * builds localized text and an analytics event, picks the overlay by switch type, and runs the
 * show call on the thread pool. Errors from showing are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GG.Models;
using GG.Models.AnalyticsEvents;
using GG.Models.OverlayNotification;
using GG.Services.Locales;
using GG.Services.OverlayNotification;
using SteelSeries.GG.Logging;

namespace GG.Services.Loadouts
{
    public class LoadoutsOverlayService : ILoadoutsOverlayService
    {
        /// <summary>
        /// Shared by all three overlay definitions below.
        /// </summary>
        private const int DefaultDurationSeconds = 5;

        /// <summary>
        /// The manual-switch overlay is the only one disabled by default; the shortcut and
        /// automatic ones start enabled.
        /// </summary>
        private static readonly Overlay s_loadoutDeployedOverlay = new()
        {
            Name = "ggLoadoutDeployed",
            DisplayName = "loadouts.settings.overlaysNotifications.loadoutSwitchedManual.title",
            Type = OverlayType.FireAndForget,
            DefaultEnabledValue = false,
            Duration = DefaultDurationSeconds,
            DefaultPosition = OverlayPosition.TopRight
        };

        private static readonly Overlay s_loadoutShortcutDeployedOverlay = new()
        {
            Name = "ggLoadoutShortcutDeployed",
            DisplayName = "loadouts.settings.overlaysNotifications.loadoutSwitchedShortcut.title",
            Type = OverlayType.FireAndForget,
            DefaultEnabledValue = true,
            Duration = DefaultDurationSeconds,
            DefaultPosition = OverlayPosition.TopRight
        };

        private static readonly Overlay s_loadoutAutoDeployedOverlay = new()
        {
            Name = "ggLoadoutAutoDeployed",
            DisplayName = "loadouts.settings.overlaysNotifications.loadoutSwitchedAuto.title",
            Type = OverlayType.FireAndForget,
            DefaultEnabledValue = true,
            Duration = DefaultDurationSeconds,
            DefaultPosition = OverlayPosition.TopRight
        };

        private readonly IOverlayNotificationService _overlayNotificationService;
        private readonly ILocalesService _localesService;
        private readonly ILogger _logger;

        public LoadoutsOverlayService(
            IOverlayNotificationService overlayNotificationService,
            ILocalesService localesService,
            ILogger logger)
        {
            // Each dependency is checked here, so the fields are never null in later methods.
            _overlayNotificationService = overlayNotificationService
                ?? throw new ArgumentNullException(nameof(overlayNotificationService));
            _localesService = localesService ?? throw new ArgumentNullException(nameof(localesService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void RegisterLoadoutsOverlays()
        {
            _overlayNotificationService.RegisterOverlays(new RegisterOverlayPayload
            {
                SubAppId = Constants.SubApps.GG,
                ProductName = Constants.SubApps.QUICKSET,
                Overlays = new[]
                {
                    s_loadoutDeployedOverlay,
                    s_loadoutShortcutDeployedOverlay,
                    s_loadoutAutoDeployedOverlay
                }
            });
        }

        public async Task ShowLoadoutDeployedOverlay(string loadoutName, string switchType)
        {
            var title = _localesService.GetLocalizedText("loadouts.overlays.loadoutSwitched.title");
            // Every #PROFILENAME# placeholder in the localized template is replaced with the
            // loadout name, e.g. "Switched to #PROFILENAME#" with "FPS" becomes "Switched to FPS".
            var content = _localesService.GetLocalizedText("loadouts.overlays.loadoutSwitched.content")
                                          .Replace("#PROFILENAME#", loadoutName);

            // The loadout name is both shown in the overlay text and recorded as the analytics
            // "name" property.
            var analyticsEvent = new ScreenOverlayViewedEvent(
                "gg_overlays_loadout_deployed",
                new Dictionary<string, object>
                {
                    ["name"] = loadoutName
                });

            var payload = new ShowOverlayPayload
            {
                Title = title,
                Icon = OverlayIcon.Pc,
                Content = content,
                Color = OverlayColor.Default,
                Priority = OverlayPriority.Low,
                AnalyticsEvent = analyticsEvent
            };

            // Matching is exact and case-sensitive: "Manual", null or any other value gives
            // string.Empty, and that empty name is still passed on to the service.
            var overlayName = switchType switch
            {
                "manual" => s_loadoutDeployedOverlay.Name,
                "shortcut" => s_loadoutShortcutDeployedOverlay.Name,
                "automatic" => s_loadoutAutoDeployedOverlay.Name,
                _ => string.Empty
            };


            // The synchronous service call runs on the thread pool so the caller is not blocked;
            // because QueueOverlay catches its own exceptions, the awaited task completes normally
            // even when showing fails.
            await Task.Run(() => QueueOverlay(overlayName, payload));
        }

        private void QueueOverlay(string overlayName, ShowOverlayPayload payload)
        {
            try
            {
                _overlayNotificationService.ShowOverlayByName(Constants.SubApps.QUICKSET, overlayName, payload);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged and the exception is swallowed, so callers
                // never learn that the overlay was not shown.
                _logger.Warning($"{Constants.SubApps.QUICKSET}: Could not show overlay {overlayName}: {ex.Message}");
            }
        }
    }
}
