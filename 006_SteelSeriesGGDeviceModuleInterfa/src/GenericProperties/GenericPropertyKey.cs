namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties;

/// <summary>
/// Identifies a specific GenericProperty from the Derived Device
/// </summary>
public record GenericPropertyKey
{
    /// <summary>
    /// GenericProperty identifying data
    /// </summary>
    public string Identifier { get; init; }

    /// <summary>
    /// As a record, two keys are equal when their runtime type and Identifier match, which
    /// dictionary lookups depend on.
    /// </summary>
    public GenericPropertyKey(string identifier)
    {
        Identifier = identifier;
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        return Identifier;
    }
}
