/*
 * Names a status property by one identifier string; as records, two keys of the same type with
 * equal identifiers compare equal, and ToString returns that identifier.
 */
namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties;

public record GenericStatusPropertyKey
{
    /// <summary>
    /// GenericProperty identifying data
    /// </summary>
    public string Identifier { get; private init; }

    public GenericStatusPropertyKey(string identifier)
    {
        Identifier = identifier;
    }
    
    /// <inheritdoc/>
    public override string ToString()
    {
        return Identifier;
    }
}
