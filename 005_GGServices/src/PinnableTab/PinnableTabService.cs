/*
 * Maps pinnable tabs between database entities and models, saves pin changes, and auto-pins tabs
 * when a device connects. The constructor subscribes to the event manager's MessageSent.
 * OnDeviceConnected then filters those messages for deviceConnected events that carry an integer
 * type. Every change goes through the private UpdatePinnableTab overload, which saves via the
 * repository and then sends a PinnableTabChangedMessage to ConnectionGroup.All.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using GG.Models.Eventing;
using GG.Models.PinnableTab;
using GG.Models.WebSocket.Events;
using GG.Services.ApplicationSettings;
using GG.Services.EventManager;
using GG.Services.Socket.Server;
using GG.Services.SubApps;
using SteelSeries.GG.Logging;

namespace GG.Services.PinnableTab;

public class PinnableTabService : IPinnableTabService
{
    const string MomentsSubAppName = "moments";
    const string SonarSubAppName = "sonar";

    readonly IPinnableTabRepository _repository;
    readonly IEventManagerService _eventManagerService;
    readonly IApplicationSettingsService _applicationSettingsService;
    readonly ISubAppsService _subAppsService;
    readonly ILogger _logger;

    public PinnableTabService(IPinnableTabRepository repository,
                              IEventManagerService eventManagerService,
                              IApplicationSettingsService applicationSettingsService,
                              ISubAppsService subAppsService,
                              ILogger logger)
    {
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _eventManagerService = eventManagerService ?? throw new ArgumentNullException(nameof(eventManagerService));
        _applicationSettingsService = applicationSettingsService ?? throw new ArgumentNullException(nameof(applicationSettingsService));
        _subAppsService = subAppsService ?? throw new ArgumentNullException(nameof(subAppsService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        _eventManagerService.MessageSent += OnDeviceConnected;
    }

    public IEnumerable<Models.PinnableTab.PinnableTab> GetPinnableTabs()
    {
        // The repository call runs at once, but Select is deferred, so each enumeration of the
        // result builds new model objects.
        return _repository.GetPinnableTabs().Select(pinnableTabEntity =>
                {
                    return MapToModel(pinnableTabEntity);
                });
    }

    public Models.PinnableTab.PinnableTab? UpdatePinnableTab(Models.PinnableTab.PinnableTab pinnableTab)
    {
        var pinnableTabEntity = _repository.GetPinnableTabByName(pinnableTab.Name);

        if (pinnableTabEntity == null)
        {
            return null;
        }
        // Only IsPinned is taken from the model. AutoActionCompleted and any other stored fields
        // keep their saved values.
        pinnableTabEntity.IsPinned = pinnableTab.IsPinned;

        UpdatePinnableTab(pinnableTabEntity);
        return MapToModel(pinnableTabEntity);
    }

    private static Models.PinnableTab.PinnableTab MapToModel(Database.Entities.PinnableTabEntity entity)
    {
        return new Models.PinnableTab.PinnableTab
        {
            Name = entity.Name,
            IsPinned = entity.IsPinned
        };
    }

    void OnDeviceConnected(object sender, EventMessageSentEventArgs e)
    {
        // Any other message is ignored, as is one whose data is not a JSON object with an integer
        // "type" property.
        if (e.Message.Event != "deviceConnected"
            || e.Message.Data is not JsonElement data
            || data.ValueKind != JsonValueKind.Object
            || !data.TryGetProperty("type", out var typeElement)
            || !typeElement.TryGetInt32(out var deviceType))
        {
            return;
        }

        // When GetBool reports false, tabs are unpinned and the flag is set to true, so later
        // connections skip this block. Unpinning runs before the auto-pins below, so it cannot
        // undo them.
        if (_applicationSettingsService.GetBool("deviceOwner") == false)
        {
            unPinAllTabs();
            _applicationSettingsService.Set("deviceOwner", true);
        }

        if (DeviceConnected.s_audioTypes.Contains(deviceType))
        {
            autoPinTab(SonarSubAppName);
        }

        if (DeviceConnected.s_mouseTypes.Contains(deviceType))
        {
            autoPinTab("aimtools");
        }

        // news and engine are auto-pinned for every device type. sonar and aimtools are pinned
        // only for types in DeviceConnected's audio and mouse sets.
        autoPinTab("news");
        autoPinTab("engine");
    }

    void autoPinTab(string tabName)
    {
        var tab = _repository.GetPinnableTabByName(tabName);
        // AutoActionCompleted limits auto-pinning to once per tab, so a tab later unpinned through
        // the public UpdatePinnableTab is not pinned again here.
        if (tab == null || tab.AutoActionCompleted)
        {
            return;
        }
        tab.IsPinned = true;
        tab.AutoActionCompleted = true;
        UpdatePinnableTab(tab);
    }

    void unPinAllTabs()
    {
        foreach (string tabName in PinnableTabName.TabsList)
        {
            var tab = _repository.GetPinnableTabByName(tabName);
            if (tab == null)
            {
                // A listed tab missing from the database is logged and skipped, and the remaining
                // tabs are still processed.
                _logger.Error($"Failed to get pinnable tab : {tabName}.");
                continue;
            }

            if (ShouldUnpin(tab))
            {
                tab.IsPinned = false;
                UpdatePinnableTab(tab);
            }
        }
    }

    bool ShouldUnpin(Database.Entities.PinnableTabEntity tab)
    {
        // For example, a pinned sonar tab whose AutoActionCompleted is false stays pinned while
        // the sonar sub-app is enabled and is unpinned when it is disabled. A pinned, not yet
        // auto-handled tab other than moments or sonar is always unpinned.
        return !tab.AutoActionCompleted && tab.IsPinned && (tab.Name switch
        {
            MomentsSubAppName => !_subAppsService.GetSubApp(MomentsSubAppName).IsEnabled,
            SonarSubAppName => !_subAppsService.GetSubApp(SonarSubAppName).IsEnabled,
            _ => true,
        });
    }

    void UpdatePinnableTab(Database.Entities.PinnableTabEntity tab)
    {
        _repository.UpdatePinnableTab(tab);
        // Saving comes before sending, so if the repository throws, no change message goes out.
        _eventManagerService.SendMessage(PinnableTabChangedMessage.Build(tab.Name, tab.IsPinned), ConnectionGroup.All);
    }
}
