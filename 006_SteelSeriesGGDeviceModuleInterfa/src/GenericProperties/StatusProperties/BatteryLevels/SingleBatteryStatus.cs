using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.StatusProperties.BatteryLevels;

/// <summary>
/// Battery state of a device with one battery. Percent is meaningful only when StatusKnown is true.
/// </summary>
public record SingleBatteryStatus : GenericStatusPropertyData<BatteryLevelsPropertyKey, BatteryLevelsTypes>
{
    /// <summary>
    /// Provides a string representation of this object, including the type, and the
    /// status known, and the percentage of charge, and the charging status.
    /// </summary>
    public override string ToString()
    {
        // Prints the raw fields, so Percent and Charging appear even when StatusKnown is false.
        return string.Format("Type {0}.  StatusKnown {1}, Percent {2}, Charging {3}",
            BatteryLevels.ToSerializedValue(Type),
            StatusKnown,
            Percent,
            Charging);
    }

    /// <summary>
    /// Perform a shallow copy operation on this object.
    /// </summary>
    public override SingleBatteryStatus ShallowCopy()
    {
        // A memberwise copy is complete here because every added field is a bool or an int.
        return (SingleBatteryStatus)MemberwiseClone();
    }

    #region Serialized values
    /// <summary>
    /// Whether the status is known.
    /// </summary>
    [JsonPropertyName("statusKnown")]
    public bool StatusKnown { get; set; }

    /// <summary>
    /// The percentage of charge.
    /// </summary>
    [JsonPropertyName("percent")]
    public int Percent { get; set; }

    /// <summary>
    /// Whether the battery is currently charging.
    /// </summary>
    [JsonPropertyName("charging")]
    public bool Charging { get; set; }
    #endregion

    /// <summary>
    /// Always keyed by BatteryLevels.PropName and typed SingleBattery.
    /// </summary>
    public SingleBatteryStatus()
        : base(BatteryLevels.PropName, BatteryLevelsTypes.SingleBattery)
    { }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    protected SingleBatteryStatus(SingleBatteryStatus original) : base(original)
    {
        // Every added field has to be copied here, or record copies made with "with" lose it.
        StatusKnown = original.StatusKnown;
        Percent = original.Percent;
        Charging = original.Charging;
    }
}
