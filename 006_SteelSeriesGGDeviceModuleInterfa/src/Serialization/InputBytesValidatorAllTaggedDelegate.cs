namespace SteelSeries.GG.DeviceModuleInterface.Serialization;

/// <summary>
/// Validates input bytes together with their tag.
/// </summary>
public delegate bool InputBytesValidatorAllTaggedDelegate<in T>(T context, byte[] inputBytes, string tag);
