/*
 * Asks the Windows configuration manager, through the injected ICfgMgr32, for the interface paths
 * of present HID devices and for the instance IDs of present devices under the USB enumerator.
 * Both queries follow the same steps: read the required buffer size, allocate a char buffer, fetch
 * the NUL-separated list into it, and start again from the size step while the fetch reports
 * CR_BUFFER_SMALL. Each HID path is then tagged by IsBluetooth, a plain substring test for a fixed
 * GUID string.
 */
using static Windows.Win32.PInvoke;
using SteelSeries.GG.DeviceIO.InternalInterfaces;
using SteelSeries.GG.DeviceIO.WindowsAPI.InternalInterfaces;

namespace SteelSeries.GG.DeviceIO
{
	internal class DeviceQueries : IDeviceQueries
	{
		/// <summary>
		/// Any device path that contains this GUID text, in any letter case, counts as Bluetooth in
		/// IsBluetooth.
		/// </summary>
		private static readonly string s_bluetoothOverGattGuidString = "00001812-0000-1000-8000-00805F9B34FB";
		private readonly ICfgMgr32 _cfgMgr;

		public DeviceQueries(ICfgMgr32 cfgMgr32)
		{
			_cfgMgr = cfgMgr32;
		}

		public unsafe List<(string Path, bool IsBluetooth)> GetHidDevicePaths()
		{
			List<string> hidDeviceInterfaceList = new List<string>();
			List<(string Path, bool IsBluetooth)> returnResult = new List<(string Path, bool IsBluetooth)>();

			Windows.Win32.Devices.DeviceAndDriverInstallation.CONFIGRET configurationReturnCode;
			// Only CR_BUFFER_SMALL repeats the loop, for example when a device arrives between the
			// size call and the list call and the list outgrows the size just read; any other
			// failure leaves the loop and throws below.
			do
			{
				configurationReturnCode = _cfgMgr.CMGetDeviceInterfaceListSize(
					out uint bufferLength,
					in GUID_DEVINTERFACE_HID,
					null,
					Windows.Win32.Devices.DeviceAndDriverInstallation.CM_GET_DEVICE_INTERFACE_LIST_FLAGS.CM_GET_DEVICE_INTERFACE_LIST_PRESENT);

				if (configurationReturnCode != Windows.Win32.Devices.DeviceAndDriverInstallation.CONFIGRET.CR_SUCCESS)
				{
					throw new InvalidOperationException("Could not retrieve device interface list size");
				}

				Memory<char> buffer = new char[bufferLength + 1];
				configurationReturnCode = _cfgMgr.CMGetDeviceInterfaceList(
					in GUID_DEVINTERFACE_HID,
					null,
					buffer,
					bufferLength,
					Windows.Win32.Devices.DeviceAndDriverInstallation.CM_GET_DEVICE_INTERFACE_LIST_FLAGS.CM_GET_DEVICE_INTERFACE_LIST_PRESENT);

				if (configurationReturnCode == Windows.Win32.Devices.DeviceAndDriverInstallation.CONFIGRET.CR_SUCCESS)
				{
					// The list is NUL-terminated strings followed by an extra NUL, and the
					// buffer's spare chars are also NUL, so RemoveEmptyEntries keeps just the
					// paths: A, NUL, B, NUL, NUL gives [A, B], and an empty device list gives an
					// empty result.
					hidDeviceInterfaceList = buffer.ToString().Split('\0', StringSplitOptions.RemoveEmptyEntries).ToList();
					break;
				}

			} while (configurationReturnCode == Windows.Win32.Devices.DeviceAndDriverInstallation.CONFIGRET.CR_BUFFER_SMALL);

			if (configurationReturnCode != Windows.Win32.Devices.DeviceAndDriverInstallation.CONFIGRET.CR_SUCCESS)
			{
				throw new InvalidOperationException("Unable to retrieve device interface list");
			}

			foreach (string devicePath in hidDeviceInterfaceList)
			{
				if (IsBluetooth(devicePath))
				{
					returnResult.Add((devicePath, true));
				}
				else
				{
					returnResult.Add((devicePath, false));
				}
			}

			return returnResult;
		}

		public List<string> GetUsbDeviceInstanceIds()
		{
			List<string> deviceInstanceIdList = new List<string>();

			Windows.Win32.Devices.DeviceAndDriverInstallation.CONFIGRET configurationReturnCode;
			do
			{
				// Same size-then-fetch retry as GetHidDevicePaths, but filtered to present devices
				// whose enumerator is USB, so the result is instance IDs, not interface paths, and
				// carries no Bluetooth tag.
				configurationReturnCode = _cfgMgr.CMGetDeviceIDListSize(out uint bufferLength, "USB", (uint)Windows.Win32.Devices.DeviceAndDriverInstallation.CM_GET_DEVICE_ID_LIST_FLAGS.CM_GETIDLIST_FILTER_ENUMERATOR | (uint)Windows.Win32.Devices.DeviceAndDriverInstallation.CM_GET_DEVICE_ID_LIST_FLAGS.CM_GETIDLIST_FILTER_PRESENT);
				if (configurationReturnCode != Windows.Win32.Devices.DeviceAndDriverInstallation.CONFIGRET.CR_SUCCESS)
				{
					throw new InvalidOperationException("Could not retrieve device instance list size");
				}

				Memory<char> buffer = new char[bufferLength + 1];
				configurationReturnCode = _cfgMgr.CMGetDeviceIDList("USB", buffer, bufferLength, (uint)Windows.Win32.Devices.DeviceAndDriverInstallation.CM_GET_DEVICE_ID_LIST_FLAGS.CM_GETIDLIST_FILTER_ENUMERATOR | (uint)Windows.Win32.Devices.DeviceAndDriverInstallation.CM_GET_DEVICE_ID_LIST_FLAGS.CM_GETIDLIST_FILTER_PRESENT);
				if (configurationReturnCode == Windows.Win32.Devices.DeviceAndDriverInstallation.CONFIGRET.CR_SUCCESS)
				{
					deviceInstanceIdList = buffer.ToString().Split('\0', StringSplitOptions.RemoveEmptyEntries).ToList();
					break;
				}

			} while (configurationReturnCode == Windows.Win32.Devices.DeviceAndDriverInstallation.CONFIGRET.CR_BUFFER_SMALL);

			if (configurationReturnCode != Windows.Win32.Devices.DeviceAndDriverInstallation.CONFIGRET.CR_SUCCESS)
			{
				throw new InvalidOperationException("Unable to retrieve device instance list");
			}

			return deviceInstanceIdList;
		}

		public bool IsBluetooth(string path)
		{
			// Ordinal, case-insensitive substring match anywhere in the path.
			return path.Contains(s_bluetoothOverGattGuidString, StringComparison.OrdinalIgnoreCase);
		}
	}
}
