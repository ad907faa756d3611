using GG.Models.Eventing;
using GG.Models.WebSocket.Events;
using GG.Services.EventManager;
using GG.Services.Loadouts;
using GG.Services.Socket.Server;
using GG.Services.Utilities;
using SteelSeries.GG.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GG.Models.DeviceConnection;
using GG.Models.Loadouts;

namespace GG.Services.DeviceConnection;

/// <summary>
/// Tracks which connected devices may use Loadouts, both from pre-connect notifications and from
/// device-connected events on the event manager.
/// </summary>
public class DeviceConnectionService : IDeviceConnectionService
{
    // Device IDs for devices that are eligble for Loadouts.
    private static readonly System.Collections.ObjectModel.ReadOnlySet<int> s_loadoutsEligible = System.Collections.ObjectModel.ReadOnlyCollection.CreateSet([
        161,    // GPro Gaming Mouse,
        162,    // GPro Gaming Headset,
        203,    // Rival 3,
        215,    // Rival 3 Wireless,
        232,    // Rival 5 Wireless,
        238,    // Apex Pro,
        242,    // Arctis Pro Wireless,
        243,    // Arctis Nova Pro Wireless,
        245,    // Apex 5,
        248,    // Apex 7,
        252,    // Rival 5,
        274,    // Apex Pro TKL,
        275,    // Apex Pro Mini,
        276,    // Apex Pro Mini WL,
        277,    // Apex Pro TKL WL,
        278,    // Apex Pro TKL V2,
        279,    // Apex Pro Mini Wired V2,
        302,    // Apex Pro Mini WL V2,
        303,    // Apex Pro TKL WL V2,
        314,    // Apex Pro Polaris,
        315,    // Apex Pro Mini Polaris,
        316,    // Apex Pro Mini WL Polaris,
        320,    // Apex Pro TKL WL Polaris,
        328,    // Apex Pro TKLP,
        329,    // Apex Pro TKLP X,
        330,    // Apex Pro TKLP WL,
        334,    // Apex Pro TKLPB,
        335,    // Apex Pro TKLPB X,
        350,    // Apex Pro B8,
        351,    // Apex Pro B8 WB,
        352,    // Apex Pro Mini B8,
        353,    // Apex Pro Mini B8 WB,
        355,    // Apex Pro TKLP WB,
        357,    // Apex Pro TKLPB WB,
        358,    // Apex Pro B8 WL,
        360,    // Apex Pro TKLP X WL,
        362,    // Apex Pro TKLPB X WL,
        308,    // Arctis Nova 7 Wireless,
        310,    // Arctis Nova 1,
        340,    // Arctis Nova 3,
        324,    // Arctis Nova 5,
        326,    // Arctis Nova 5X,
        364,    // Arctis Nova Pro Wireless X,
        366,    // Arctis Nova Pro Wired,
        342,    // Arctis Nova 7 X,
        367,    // Arctis Nova 1P,
        373,    // Arctis Nova Pro Xbox,
        374,    // Arctis Nova Pro PS
    ]);

    private readonly IEventManagerService _eventManagerService;
    private readonly ILoadoutsService _loadoutsService;
    private readonly ILogger _logger;

    private readonly System.Threading.Lock _engineEligibleDevicesLock = new();
    private IReadOnlyList<LoadoutDeviceNoStatus> _engineEligibleDevices = [];
    private bool _engineEligibleDevicesReady;

    public DeviceConnectionService(
        IEventManagerService eventManagerService,
        ILoadoutsService loadoutsService,
        ILogger logger)
    {
        _eventManagerService = eventManagerService ?? throw new ArgumentNullException(nameof(eventManagerService));
        _loadoutsService = loadoutsService ?? throw new ArgumentNullException(nameof(loadoutsService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public void RegisterDeviceConnectedEvent()
    {
        _eventManagerService.MessageSent += HandleMessageSentEvent;
    }

    public void PreConnect(DevicePreConnectData data)
    {
        // Eligibility is decided only by membership of the device id in the fixed set above;
        // unknown ids are ignored silently.
        if (s_loadoutsEligible.Contains(data.DeviceId))
        {
            // The resulting Loadout model may be null, but we still
            // want to mark it eligible.
            MarkDeviceLoadoutsEligible(data.DeviceId, "PreConnect");
        }
    }

    public void EngineDevicePreConnectionComplete()
    {
        var preConnectCompleteMessage = EngineDevicePreConnectionCompleteMessage.Build();
        _eventManagerService.SendMessage(preConnectCompleteMessage, ConnectionGroup.Service, Guid.Empty);
    }

    public void CacheDevices(UpdateDevicesPayloadV1 devicesPayload)
    {
        // The version and app checks run inside the lock so a rejected payload leaves the previous
        // cache and ready flag untouched.
        using (_engineEligibleDevicesLock.EnterScope())
        {
            if (devicesPayload.Version != 1 || devicesPayload.AppName != Constants.SubApps.ENGINE)
            {
                throw new InvalidOperationException("Unable to process device update data");
            }

            // Replaces the whole list rather than mutating it, so a list already handed out by
            // GetCachedLoadoutsEligibleDevices is never changed under its reader.
            _engineEligibleDevices = [
                .. devicesPayload.Devices.Where(d => s_loadoutsEligible.Contains(d.Id)),
            ];

            _engineEligibleDevicesReady = true;
        }
    }

    /// <summary>
    /// IsReady stays false until the first accepted CacheDevices call; before then an empty list
    /// means "not known yet", not "no eligible devices".
    /// </summary>
    public (IReadOnlyList<LoadoutDeviceNoStatus> Devices, bool IsReady) GetCachedLoadoutsEligibleDevices()
    {
        using (_engineEligibleDevicesLock.EnterScope())
        {
            return (_engineEligibleDevices, _engineEligibleDevicesReady);
        }
    }

    /// <summary>
    /// Any exception is logged and swallowed because this runs as an event handler on the event
    /// manager's message path.
    /// </summary>
    private void HandleMessageSentEvent(object? sender, EventMessageSentEventArgs eventArgs)
    {
        try
        {
            if (eventArgs.Message.Event == DeviceConnectedMessage.s_deviceConnected)
            {
                HandleDeviceConnected(eventArgs.Message.Data.ToEventData<DeviceConnectedMessage.DeviceConnectedData>());
            }
        }
        catch (Exception e)
        {
            _logger.Error($"error handling message sent event {eventArgs.Message.Event}: {e}");
        }
    }

    private void HandleDeviceConnected(DeviceConnectedMessage.DeviceConnectedData? data)
    {
        if (data == null)
        {
            _logger.Error("Invalid device connected message data");
            return;
        }

        if (s_loadoutsEligible.Contains(data.DeviceId))
        {
            // The resulting Loadout model may be null, but we still want to mark it eligible
            MarkDeviceLoadoutsEligible(data.DeviceId, "handleDeviceConnected");
        }
    }

    /// <summary>
    /// The two eligibility calls are isolated so one failing does not stop the other, but an
    /// exception from creating the default loadout is not caught and reaches the caller.
    /// </summary>
    private void MarkDeviceLoadoutsEligible(int deviceId, string context)
    {
        try
        {
            _loadoutsService.SetEligible();
        }
        catch (Exception e)
        {
            // If this fails, just move on and try the rest.
            _logger.Error($"Error setting quickset eligibility in {context}: {e}");
        }

        try
        {
            _loadoutsService.SetDeviceFamilyEligible(deviceId.ToString(CultureInfo.InvariantCulture));
        }
        catch (Exception e)
        {
            _logger.Error($"Error setting quickset device family eligibility in {context}: {e}");
        }

        _loadoutsService.CreateDefaultLoadoutForConnectedDevice();
    }
}
