// Stand-in for a device-module plug-in (none is in the repo): the module of a mouse (vendor id 0x1038, product id
// 0x1836, usage page 0xFFC0) with three onboard profile slots. The loader creates it with the host's IIOLib; all it
// reports is read from the device as HID feature reports (Reports.cs), and its writes set them.
using SteelSeries.GG.DeviceIO;
using SteelSeries.GG.DeviceIO.Models;
using SteelSeries.GG.DeviceModuleInterface;
using SteelSeries.GG.DeviceModuleInterface.EventArguments;
using SteelSeries.GG.DeviceModuleInterface.GenericProperties;
using SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.LedBrightness;
using SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.ProfileGuid;
using SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.ProfileName;
using SteelSeries.GG.DeviceModuleInterface.Serialization;

namespace DeviceModule;

public class StandInMouseModule : IDeviceModuleInterfaceV1, IDeviceModuleOnboardProfileInterfaceV1
{
    private const ushort VendorId = 0x1038;
    private const ushort ProductId = 0x1836;
    private const ushort UsagePage = 0xFFC0;
    private static readonly string[] s_slotIds = ["1", "2", "3"];
    private static readonly GenericPropertyKey[] s_properties = [LedBrightness.PropName, ProfileName.PropName, ProfileGuid.PropName];

    private readonly IIOLib _ioLib;
    private DeviceInfo? _device;

    public StandInMouseModule(IIOLib ioLib)
    {
        _ioLib = ioLib;
    }

    public event EventHandler<DeviceConnectedEventArgs>? DeviceConnected;
    public event EventHandler<DeviceDisconnectedEventArgs>? DeviceDisconnected;
    public event EventHandler<DeviceConnectionErrorEventArgs>? DeviceConnectionError;
    public event EventHandler<DeviceReadyEventArgs>? DeviceReady;
    public event EventHandler<PropertiesChangedEventArgs>? PropertiesChanged;
    public event EventHandler<StatusPropertiesChangedEventArgs>? StatusPropertiesChanged;
    public event EventHandler<OnboardProfilesReadyEventArgs>? OnboardProfilesReady;
    public event EventHandler<OnboardProfileSlotChangedEventArgs>? OnboardProfileSlotChanged;

    private DeviceInfo Device => _device ?? throw new InvalidOperationException("The module is not initialized.");

    /// <summary>
    /// Finds the mouse among IOLib's devices and reports its onboard profiles.
    /// </summary>
    public void Initialize()
    {
        _device = _ioLib.GetDevices().FirstOrDefault(device => device.Vid == VendorId && device.Pid == ProductId && device.UsagePage == UsagePage)
                  ?? throw new InvalidOperationException("The mouse is not connected.");
        DeviceConnected?.Invoke(this, new DeviceConnectedEventArgs(new DeviceConnectedDataV1
        {
            DeviceName = Device.ProductName, DeviceId = (uint)Device.UniqueId, Vid = Device.Vid, Pid = Device.Pid, IsBootloader = false,
            ReadProperties = s_properties, WriteProperties = s_properties, StatusProperties = []
        }));
        DeviceReady?.Invoke(this, new DeviceReadyEventArgs(new DeviceReadyDataV1 { DeviceName = Device.ProductName }));
        OnboardProfilesReady?.Invoke(this, new OnboardProfilesReadyEventArgs(new OnboardProfilesReadyDataV1
        {
            DeviceName = Device.ProductName,
            Profiles = s_slotIds.Select(slotId => new OnboardProfileData { SlotId = slotId, Properties = ReadOnboardProfileSlot(slotId) }).ToList()
        }));
    }

    public void Unload()
    {
        if (_device is { } device)
        {
            _device = null;
            DeviceDisconnected?.Invoke(this, new DeviceDisconnectedEventArgs(new DeviceDisconnectedDataV1
            {
                DeviceName = device.ProductName, DeviceId = (uint)device.UniqueId, Vid = device.Vid, Pid = device.Pid
            }));
        }
    }

    public void Dispose() => Unload();

    public FirmwareVersion GetFirmwareVersion() => new([$"{Device.VersionNumber >> 8}.{Device.VersionNumber & 0xFF}"]);

    public GenericPropertyKey[] GetSupportedReadableProperties() => s_properties;

    public GenericPropertyKey[] GetSupportedWritableProperties() => s_properties;

    public GenericStatusPropertyKey[] GetSupportedStatusProperties() => [];

    public Dictionary<GenericStatusPropertyKey, IGenericStatusPropertyData> GetCurrentStatusProperties() => new();

    /// <summary>
    /// The LED brightness, and the name and guid of the profile in the active slot.
    /// </summary>
    public Dictionary<GenericPropertyKey, IGenericPropertyData> Read(GenericPropertyKey[] keys)
    {
        var settings = Transfer(new GlobalSettingsReport { Identifier = "global_settings" }, GlobalSettingsReport.ReportId);
        var properties = ReadOnboardProfileSlot(ActiveSlotId(settings));
        properties[LedBrightness.PropName] = new GlobalLedBrightnessProperty { Min = 0, Max = 100, Value = settings.Brightness };
        return properties.Where(property => keys.Contains(property.Key)).ToDictionary();
    }

    public void Write(Dictionary<GenericPropertyKey, IGenericPropertyData> data, ProfileFlags profileFlags, WriteFlags writeFlags)
    {
        var old = Read(s_properties);
        var settings = Transfer(new GlobalSettingsReport { Identifier = "global_settings" }, GlobalSettingsReport.ReportId);
        if (data.TryGetGlobalLedBrightnessProperty(out var brightness))
        {
            Transfer(settings with { Write = true, Brightness = (byte)Math.Clamp(brightness.Value, 0, 100) }, GlobalSettingsReport.ReportId);
        }

        WriteAndSaveOnboardProfileSlot(ActiveSlotId(settings), data);
        PropertiesChanged?.Invoke(this, new PropertiesChangedEventArgs(new PropertiesChangedDataV1
        {
            DeviceName = Device.ProductName, Old = old, New = Read(s_properties)
        }));
    }

    public IReadOnlyList<string> OnboardProfileSlotIds() => s_slotIds;

    public Dictionary<GenericPropertyKey, IGenericPropertyData> ReadOnboardProfileSlot(string slotId)
    {
        var slot = Transfer(new ProfileSlotReport { Identifier = "profile_slot" }, SlotReportId(slotId));
        return new Dictionary<GenericPropertyKey, IGenericPropertyData>
        {
            [ProfileGuid.PropName] = new ProfileGuidProperty { Guid = Guid.TryParse(slot.Guid, out var guid) ? guid : Guid.Empty },
            [ProfileName.PropName] = new ProfileNameProperty { Name = slot.Name },
        };
    }

    public void WriteAndSaveOnboardProfileSlot(string slotId, Dictionary<GenericPropertyKey, IGenericPropertyData> data)
    {
        var slot = Transfer(new ProfileSlotReport { Identifier = "profile_slot" }, SlotReportId(slotId));
        if (data.TryGetProfileGuidProperty(out var guid))
        {
            slot.Guid = guid.Guid.ToString();
        }

        if (data.TryGetProfileNameProperty(out var name))
        {
            slot.Name = name.Name;
        }

        Transfer(slot with { Write = true }, SlotReportId(slotId));
    }

    /// <summary>
    /// A device that never had its active slot set reads 0, which stands for the first slot.
    /// </summary>
    private static string ActiveSlotId(GlobalSettingsReport settings) =>
        settings.ActiveSlot >= 1 && settings.ActiveSlot <= s_slotIds.Length ? settings.ActiveSlot.ToString() : s_slotIds[0];

    private static byte SlotReportId(string slotId)
    {
        var index = Array.IndexOf(s_slotIds, slotId);
        return index < 0
            ? throw new ArgumentException($"No onboard profile slot '{slotId}'.", nameof(slotId))
            : (byte)(ProfileSlotReport.FirstReportId + index + 1);
    }

    /// <summary>
    /// Sends the report to the device, or reads it from the device into the report's members.
    /// </summary>
    private T Transfer<T>(T report, byte reportId) where T : FeatureReport
    {
        var context = new DeviceSerializationContext
        {
            InputReportSize = Device.InputReportSize, OutputReportSize = Device.OutputReportSize, FeatureReportSize = Device.FeatureReportSize,
            ReportId = reportId
        };
        report.Serialize(context, out var chunks);
        var result = _ioLib.HidIO(Device.UniqueId, chunks);
        if (result.IsError())
        {
            throw new IOException($"Feature report {reportId} failed: {result}");
        }

        if (!report.Write)
        {
            report.Deserialize(chunks, context);
        }

        return report;
    }
}
