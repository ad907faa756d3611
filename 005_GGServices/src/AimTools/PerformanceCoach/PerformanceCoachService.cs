/*
 * Keeps a feature flag in the app key store and a trigger in keyboard shortcut 74, and keeps the
 * performance coach sub-app running while the flag is true. Initialize subscribes to the event
 * manager's MessageSent, and every message passes through the ready, disable and shortcut handlers
 * in that order. A ready message from the oldGG sub-app relaunches the feature. A disable message
 * for the performance coach sub-app relaunches it up to three times, then writes "false" to the
 * store. UpdateConfig stores the shortcut and flag, then starts or stops the sub-app, and
 * _stateLock serializes these paths against Dispose.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using GG.Models.AimTools.PerformanceCoach;
using GG.Models.AppKeyStore;
using GG.Models.Eventing;
using GG.Models.InputLib;
using GG.Models.OverlayNotification;
using GG.Models.WebSocket;
using GG.Models.WebSocket.Events;
using GG.Services.AppKeyStore;
using GG.Services.EventManager;
using GG.Services.KeyboardShortcuts;
using GG.Services.OverlayNotification;
using GG.Services.Socket.Server;
using GG.Services.SubApps;
using GG.Services.Utilities;
using SteelSeries.GG.Logging;

namespace GG.Services.AimTools.PerformanceCoach
{
    public class PerformanceCoachService : IPerformanceCoachService
    {
        /// <summary>
        /// Stored under the "gg" app. GetConfig treats only the exact value "true" as enabled, so a
        /// missing entry or any other text means disabled.
        /// </summary>
        private const string AppKeyStoreKeyEnabled = "performanceCoachEnabled";
        private const string OverlayNotificationEnabledName = "overlayPerformanceCoachEnabled";
        private const string OverlayNotificationEnabledTitle = "Performance Coach Enabled";

        /// <summary>
        /// Shortcut record id that DeployKeyboardShortcut writes, GetConfig reads and incoming
        /// keyboard shortcut messages are matched against.
        /// </summary>
        private const int ShortcutIDGameClient = 74;

        /// <summary>
        /// The count starts at 0, so the first three disable messages relaunch the sub-app (count
        /// 1, 2, 3). The fourth finds 3 &gt;= 3 and writes "false" instead.
        /// </summary>
        private const int MaxSubAppDisableRetries = 3;

        private readonly IAppKeyStoreService _appKeyStoreService;
        private readonly IEventManagerService _eventManagerService;
        private readonly IKeyboardShortcutsService _keyboardShortcutsService;
        private readonly ILogger _logger;
        private readonly IOverlayNotificationService _overlayNotificationService;
        private readonly ISubAppsService _subAppsService;

        /// <summary>
        /// Set only after RegisterOverlays returns, so a registration that throws is tried again on
        /// the next EnsureOverlayNotificationRegistered call.
        /// </summary>
        private bool _overlayNotificationRegistered;
        private bool _isListeningToMessageSentEvent;
        /// <summary>
        /// Volatile because HandleShortcutEvent reads this flag and _isDisposed without _stateLock,
        /// while other paths write them under it.
        /// </summary>
        private volatile bool _isShortcutHandlingEnabled;
        private volatile bool _isDisposed;
        /// <summary>
        /// Only UpdateConfig sets this back to 0. A relaunch from a ready message leaves it
        /// unchanged, so the count carries across ready messages.
        /// </summary>
        private int _subAppDisableRetryCount;

        private readonly string[] _launchArgs =
        {
            "-mode", "performance-coach", "-background", "-skipPresentationDelays"
        };

        /// <summary>
        /// Taken by Initialize, Dispose, UpdateConfig and the ready and disable handlers; the
        /// shortcut handler does not take it.
        /// </summary>
        private readonly object _stateLock = new();
        /// <summary>
        /// MinValue makes the first cooldown check pass, so the first enable notification is always
        /// shown.
        /// </summary>
        private DateTime _lastExecuted = DateTime.MinValue;
        private readonly TimeSpan _cooldown = TimeSpan.FromSeconds(3);

        public PerformanceCoachService(
            IAppKeyStoreService appKeyStoreService,
            IEventManagerService eventManagerService,
            IKeyboardShortcutsService keyboardShortcutsService,
            ILogger logger,
            IOverlayNotificationService overlayNotificationService,
            ISubAppsService subAppsService)
        {
            // Every dependency is required; a null one throws ArgumentNullException carrying the
            // parameter's name.
            _appKeyStoreService = appKeyStoreService ?? throw new ArgumentNullException(nameof(appKeyStoreService));
            _eventManagerService = eventManagerService ?? throw new ArgumentNullException(nameof(eventManagerService));
            _keyboardShortcutsService = keyboardShortcutsService ?? throw new ArgumentNullException(nameof(keyboardShortcutsService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _overlayNotificationService = overlayNotificationService ?? throw new ArgumentNullException(nameof(overlayNotificationService));
            _subAppsService = subAppsService ?? throw new ArgumentNullException(nameof(subAppsService));
        }

        /// <summary>
        /// Reads both stores on every call with no caching, so the result reflects whatever
        /// UpdateConfig or the disable handler last wrote.
        /// </summary>
        public PerformanceCoachConfig GetConfig()
        {
            var appKeyStoreData = _appKeyStoreService.GetByAppAndKey(Constants.SubApps.GG, AppKeyStoreKeyEnabled);
            var shortcut = _keyboardShortcutsService.GetById(ShortcutIDGameClient);

            ComboTrigger? trigger = null;
            // A missing shortcut, null TriggerData, the JSON literal null or unparsable JSON all
            // end in an empty ComboTrigger rather than an error.
            if (shortcut?.TriggerData != null)
            {
                try
                {
                    trigger = JsonSerializer.Deserialize<ComboTrigger>(shortcut.TriggerData);
                }
                catch
                {
                    // Ignore parsing error and fall back to an empty trigger
                }
            }

            return new PerformanceCoachConfig
            {
                Enabled = appKeyStoreData?.Value == "true",
                Shortcut = trigger ?? new ComboTrigger()
            };
        }

        /// <summary>
        /// Repeat calls and calls after Dispose return early, so the handler is subscribed at most
        /// once and never after disposal.
        /// </summary>
        public void Initialize()
        {
            lock (_stateLock)
            {
                if (_isDisposed || _isListeningToMessageSentEvent)
                {
                    return;
                }

                _logger.Debug($"{Constants.SubApps.PERFORMANCE_COACH}: Initializing Performance Coach Service");

                _eventManagerService.MessageSent += HandleMessageSentEvent;
                _isListeningToMessageSentEvent = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The flag is set under the lock before cleanup, so every handler that checks it stops
        /// acting. With disposing false only the flag is set, and the subscription and shortcut
        /// flag stay in place.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (_stateLock)
            {
                if (_isDisposed)
                {
                    return;
                }

                _isDisposed = true;

                if (disposing)
                {
                    UnRegisterShortcutListener();

                    if (_isListeningToMessageSentEvent)
                    {
                        _eventManagerService.MessageSent -= HandleMessageSentEvent;
                        _isListeningToMessageSentEvent = false;
                    }
                }
            }
        }

        /// <summary>
        /// Each handler filters on the event type itself. The first two take _stateLock separately,
        /// so the lock is released between them.
        /// </summary>
        private void HandleMessageSentEvent(object? sender, EventMessageSentEventArgs eventArgs)
        {
            HandleSubAppReadyEvent(eventArgs);
            HandleSubAppDisableEvent(eventArgs);
            HandleShortcutEvent(eventArgs);
        }

        private void HandleSubAppDisableEvent(EventMessageSentEventArgs eventArgs)
        {
            lock (_stateLock)
            {
                if (_isDisposed || eventArgs.Message.Event != SubAppDisableMessage.s_subAppDisable)
                    return;

                if (WebSocketParsing.GetSubAppName(eventArgs.Message.Data) != Constants.SubApps.PERFORMANCE_COACH)
                    return;

                // The relaunch happens only while the stored flag is true. Once the retry limit
                // writes "false", later disable messages do nothing until UpdateConfig enables the
                // feature again.
                if (GetConfig().Enabled)
                {
                    if (_subAppDisableRetryCount >= MaxSubAppDisableRetries)
                    {
                        _logger.Warning($"{Constants.SubApps.PERFORMANCE_COACH}: Re-enable retry limit reached ({MaxSubAppDisableRetries}). Disabling feature in app key store.");
                        _appKeyStoreService.CreateOrUpdate(Constants.SubApps.GG, AppKeyStoreKeyEnabled, "false");
                        UnRegisterShortcutListener();
                        return;
                    }

                    // Counted before the launch attempt, so a launch that throws still uses up one
                    // of the three.
                    _subAppDisableRetryCount++;
                    EnableFeature();
                }
            }
        }

        private void HandleSubAppReadyEvent(EventMessageSentEventArgs eventArgs)
        {
            lock (_stateLock)
            {
                if (_isDisposed || eventArgs.Message.Event != SubAppReadyMessage.s_subAppReady)
                    return;

                // The restart cue is the oldGG sub-app becoming ready, not the performance coach
                // sub-app itself.
                if (!IsOldGGSubApp(eventArgs.Message.Data))
                    return;

                if (GetConfig().Enabled)
                {
                    EnableFeature();
                }
            }
        }

        /// <summary>
        /// If launching throws, overlay registration and shortcut handling are skipped and keep
        /// their previous state.
        /// </summary>
        private void EnableFeature()
        {
            if (!TryEnableSubApp())
                return;

            EnsureOverlayNotificationRegistered();

            // Ensure the shortcut listener is active.
            RegisterShortcutListener();
        }

        /// <summary>
        /// Any exception from EnableSubApp becomes a logged error and false, so it does not
        /// propagate out of the event handlers.
        /// </summary>
        private bool TryEnableSubApp()
        {
            try
            {
                _subAppsService.EnableSubApp(Constants.SubApps.PERFORMANCE_COACH, _launchArgs);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error($"{Constants.SubApps.PERFORMANCE_COACH}: Could not enable sub-app: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// A failed check reports false, which makes UpdateConfig attempt a launch anyway.
        /// </summary>
        private bool TryIsSubAppRunning()
        {
            try
            {
                return _subAppsService.IsSubAppRunning(Constants.SubApps.PERFORMANCE_COACH);
            }
            catch (Exception ex)
            {
                _logger.Error($"{Constants.SubApps.PERFORMANCE_COACH}: Could not determine whether sub-app is running: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Errors are logged and swallowed, so UpdateConfig still completes its disable path.
        /// </summary>
        private void TryDisableSubApp()
        {
            try
            {
                _subAppsService.DisableSubApp(Constants.SubApps.PERFORMANCE_COACH);
            }
            catch (Exception ex)
            {
                _logger.Error($"{Constants.SubApps.PERFORMANCE_COACH}: Could not disable sub-app: {ex.Message}");
            }
        }

        /// <summary>
        /// True only when Data's "subAppName" is the string "oldGG"; any other shape returns false.
        /// </summary>
        private static bool IsOldGGSubApp(object data)
        {
            return WebSocketParsing.GetSubAppName(data) == Constants.SubApps.OLD_GG;
        }

        public void UpdateConfig(PerformanceCoachConfig config)
        {
            lock (_stateLock)
            {
                if (_isDisposed)
                {
                    return;
                }

                // A null Shortcut leaves the stored shortcut record unchanged; only the flag is
                // saved.
                if (config.Shortcut != null)
                {
                    DeployKeyboardShortcut(config.Shortcut);
                }

                // Must be read before the flag is written below. Read afterwards, it would always
                // match the new value and the off-to-on notification would never show.
                var previousConfig = GetConfig();

                _appKeyStoreService.CreateOrUpdate(
                    Constants.SubApps.GG,
                    AppKeyStoreKeyEnabled,
                    config.Enabled.ToString().ToLowerInvariant());

                if (config.Enabled)
                {
                    // Enabling grants a fresh three relaunches for later disable messages.
                    _subAppDisableRetryCount = 0;
                    EnsureOverlayNotificationRegistered();

                    // Shown only on an off-to-on change, so saving an already enabled config shows
                    // nothing.
                    if (!previousConfig.Enabled)
                    {
                        ShowOverlayNotification();
                    }

                    RegisterShortcutListener();

                    // Launched only when the check reports it is not running, so a running sub-app
                    // is not relaunched.
                    if (!TryIsSubAppRunning())
                    {
                        TryEnableSubApp();
                    }
                }
                else
                {
                    // Disabling also resets the count, stops shortcut handling and stops the
                    // sub-app; the overlay registration is kept.
                    _subAppDisableRetryCount = 0;
                    UnRegisterShortcutListener();
                    TryDisableSubApp();
                }
            }
        }

        /// <summary>
        /// A new ComboTrigger holding only these five fields is serialized as TriggerData, with
        /// DefaultTrigger set to empty. GetConfig deserializes this same JSON.
        /// </summary>
        private void DeployKeyboardShortcut(ComboTrigger shortcut)
        {
            _keyboardShortcutsService.Assign(new KeyboardShortcut
            {
                Id = ShortcutIDGameClient,
                DefaultTrigger = string.Empty,
                TriggerData = JsonSerializer.Serialize(new ComboTrigger
                {
                    HIDCode = shortcut.HIDCode,
                    Page = shortcut.Page,
                    Type = shortcut.Type,
                    Direction = shortcut.Direction,
                    Modifier = shortcut.Modifier
                })
            });
        }

        /// <summary>
        /// The listener is this flag alone: nothing subscribes or unsubscribes here, and
        /// HandleShortcutEvent checks it.
        /// </summary>
        private void RegisterShortcutListener()
        {
            _isShortcutHandlingEnabled = true;
        }

        private void UnRegisterShortcutListener()
        {
            _isShortcutHandlingEnabled = false;
        }

        private void HandleShortcutEvent(EventMessageSentEventArgs eventArgs)
        {
            // Runs without _stateLock; the two volatile flags are checked before any message
            // parsing.
            if (_isDisposed || !_isShortcutHandlingEnabled)
            {
                return;
            }

            if (eventArgs.Message.Event != KeyboardShortcutMessage.s_keyboardShortcut)
            {
                return;
            }

            if (!IsGameClientShortcut(eventArgs.Message.Data))
            {
                return;
            }

            // A new message goes to the Service connection group each time shortcut 74 fires while
            // handling is on.
            _eventManagerService.SendMessage(PerformanceCoachShortcutExecutedMessage.Build(), ConnectionGroup.Service);
        }

        private static bool IsGameClientShortcut(object? shortcutData)
        {
            // If the conversion yields null, the null-conditional gives a null ShortcutId, which
            // never equals 74, so the message is ignored.
            return shortcutData.ToEventData<KeyboardShortcutMessage.KeyboardShortcutData>()?.ShortcutId == ShortcutIDGameClient;
        }

        /// <summary>
        /// Only InvalidOperationException is caught here. Other exceptions reach the caller,
        /// UpdateConfig or EnableFeature, and leave the registered flag false.
        /// </summary>
        private void EnsureOverlayNotificationRegistered()
        {
            if (_overlayNotificationRegistered)
                return;

            try
            {
                _overlayNotificationService.RegisterOverlays(new RegisterOverlayPayload
                {
                    SubAppId = Constants.SubApps.GG,
                    ProductName = Constants.SubApps.PERFORMANCE_COACH,
                    Overlays = [new Overlay
                    {
                        Name = OverlayNotificationEnabledName,
                        Type = OverlayType.Regular,
                        DefaultEnabledValue = true,
                        Duration = 5,
                        DefaultPosition = OverlayPosition.TopLeft
                    }]
                });
                _overlayNotificationRegistered = true;
            }
            catch (InvalidOperationException ex)
            {
                _logger.Warning($"{Constants.SubApps.PERFORMANCE_COACH}: Could not register overlay notification: {ex.Message}");
            }
        }

        /// <summary>
        /// Example: a show at t=0 stamps _lastExecuted; a call at t=2 s is skipped (2 &lt; 3), and
        /// one at t=3 s shows again. The stamp is set before the call, so a failed show still
        /// starts the window.
        /// </summary>
        private void ShowOverlayNotification()
        {
            // Throttle: only show once within the cooldown window to avoid spamming
            // if this code path runs multiple times in quick succession.
            if ((DateTime.UtcNow - _lastExecuted) >= _cooldown)
            {
                _lastExecuted = DateTime.UtcNow;
                try
                {
                    _overlayNotificationService.ShowOverlayByName(
                    Constants.SubApps.PERFORMANCE_COACH,
                    OverlayNotificationEnabledName,
                    new ShowOverlayPayload
                    {
                        Title = OverlayNotificationEnabledTitle,
                        Icon = OverlayIcon.None,
                        Color = OverlayColor.Green,
                        Priority = OverlayPriority.Normal,
                    });
                }
                catch (Exception ex) when (ex is InvalidOperationException or System.Net.Http.HttpRequestException)
                {
                    // Overlay notifications are best-effort: failure to deliver one is not
                    // a Performance Coach failure and must not bring down the calling path.
                    _logger.Warning($"{Constants.SubApps.PERFORMANCE_COACH}: Could not show overlay notification: {ex.Message}");
                }
            }


        }
    }
}
