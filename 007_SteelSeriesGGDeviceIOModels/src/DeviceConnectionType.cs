/*
 * Hid is an alias for HID, so both names share the value 0 and compare equal.
 */
namespace SteelSeries.GG.DeviceIO.Models;

public enum DeviceConnectionType
{
	HID			= 0,
	Bluetooth	= 1,
	DriverlessUSB = 2,
	Hid			= HID,
	Unknown		= 3,
}
