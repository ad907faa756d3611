using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.StatusProperties.WirelessConnection;

/// <summary>
/// Status record for a device that can connect over 2.4G, Bluetooth or a cable; each link keeps its
/// own ConnectionStatus so any mix can be reported at once.
/// </summary>
public record TwoFourBTWiredStatus : GenericStatusPropertyData<WirelessConnectionPropertyKey, WirelessConnectionTypes>
{
    /// <summary>
    /// Provides a string representation of this object, including the type and
    /// each connection status.
    /// For example, the values might include 24 GHz connection status and wired
    /// status.
    /// </summary>
    public override string ToString()
    {
        // Type and the three statuses are printed through their serialized enum member values, so
        // the text matches the JSON rather than the C# enum names.
        return string.Format("Type {0}.  2.4G status: {1}, wired status: {2}, Bluetooth status: {3}",
            WirelessConnection.ToSerializedValue(Type),
            WirelessConnection.ToSerializedValue(Status24G),
            WirelessConnection.ToSerializedValue(StatusWired),
            WirelessConnection.ToSerializedValue(StatusBluetooth));
    }

    /// <summary>
    /// Perform a shallow copy operation on this object.
    /// </summary>
    public override TwoFourBTWiredStatus ShallowCopy()
    {
        // MemberwiseClone suffices because every field added here is an enum value type, so the
        // copy shares no mutable state with the source.
        return (TwoFourBTWiredStatus)MemberwiseClone();
    }

    /// <returns>\c true, if the device is connected via the 2.4G connection, or via
    /// bluetooth, or via the wired connection.
    /// Return \c false if all status types indicate "Disconnected".</returns>
    public bool IsConnected()
    {
        // True as soon as any one link reports Connected; every other status value counts as not
        // connected.
        return Status24G == ConnectionStatus.Connected
            || StatusBluetooth == ConnectionStatus.Connected
            || StatusWired == ConnectionStatus.Connected;
    }

    #region Serialized values
    /// <summary>
    /// The 2.4G status of this object.
    /// </summary>
    [JsonPropertyName("twoFourGHZStatus")]
    public ConnectionStatus Status24G { get; set; }

    /// <summary>
    /// The Bluetooth status of this object.
    /// </summary>
    [JsonPropertyName("btStatus")]
    public ConnectionStatus StatusBluetooth { get; set; }

    /// <summary>
    /// The wired status of this object.
    /// </summary>
    [JsonPropertyName("wiredStatus")]
    public ConnectionStatus StatusWired { get; set; }
    #endregion

    /// <summary>
    /// Always binds this record to the wireless connection key and the TwoFourBTWired type, so a
    /// fetch by that key can find it.
    /// </summary>
    public TwoFourBTWiredStatus()
        : base(WirelessConnection.PropName, WirelessConnectionTypes.TwoFourBTWired)
    { }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    protected TwoFourBTWiredStatus(TwoFourBTWiredStatus original) : base(original)
    {
        // The copy constructor must list every field added here; a new status field left out would
        // reset to its default in record copies made with "with".
        Status24G = original.Status24G;
        StatusBluetooth = original.StatusBluetooth;
        StatusWired = original.StatusWired;
    }
}
