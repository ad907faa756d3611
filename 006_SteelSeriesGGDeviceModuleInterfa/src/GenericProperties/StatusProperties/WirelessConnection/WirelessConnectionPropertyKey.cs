/*
 * Parameterless status property key whose identifier is the shared wireless connection string.
 */
namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.StatusProperties.WirelessConnection;

public record WirelessConnectionPropertyKey()
    : GenericStatusPropertyKey(WirelessConnection.s_wirelessConnectionKeyString);
