/*
 * Builds the per-device HID objects for device paths and gives each one a fresh numeric ID. It
 * first opens the path and reads the device's attributes, report capabilities and product string.
 * If the open, the attribute query, the preparsed-data fetch or the capabilities query fails, it
 * falls back to parsing vendor, product and interface numbers out of the path text. Both routes
 * share the interface-number parser and the same ID counter. Both also pass the injected kernel,
 * wait-handle, timing and test helpers on to each created object.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32.SafeHandles;
using SteelSeries.GG.DeviceIO.InternalInterfaces;
using SteelSeries.GG.DeviceIO.Models;
using SteelSeries.GG.DeviceIO.WindowsAPI.InternalInterfaces;
using Windows.Win32.Devices.HumanInterfaceDevice;
using Windows.Win32.Security;
using Windows.Win32.Storage.FileSystem;

namespace SteelSeries.GG.DeviceIO
{
    internal class HidInfoFactory : IHidInfoFactory
    {
        // Documentation says it's at most this count: https://learn.microsoft.com/en-us/windows-hardware/drivers/hid/hidsdi/nf-hidsdi-hidd_getproductstring
        internal const uint MAX_NAME_LENGTH = 128;

        private readonly IKernel32 _kernel32;
        private readonly IHidSdi _hidSdi;
        private readonly IHidP _hidP;
        private readonly IEventWaitHandleFactory _eventWaitHandleFactory;
        private readonly ITimeUtils _timeUtils;
        private readonly IHidInfoTestUtils _testUtils;

        /// <summary>
        /// Holds the last ID handed out. It starts at zero, so the first ID is 1, and it is only
        /// read or changed while holding _uniqueIdLock.
        /// </summary>
        private long _uniqueIdValue;
        private readonly object _uniqueIdLock = new();

        public HidInfoFactory(IKernel32 kernel32, IHidSdi hidSdi, IHidP hidP,
        IEventWaitHandleFactory eventWaitHandleFactory, ITimeUtils timeUtils, IHidInfoTestUtils testUtils)
        {
            _kernel32 = kernel32;
            _hidSdi = hidSdi;
            _hidP = hidP;
            _eventWaitHandleFactory = eventWaitHandleFactory;
            _timeUtils = timeUtils;
            _testUtils = testUtils;
        }

        /// <summary>
        /// Never returns null, because the path-parsing route cannot fail and only yields zeros for
        /// parts it cannot read.
        /// </summary>
        IHidInfo IHidInfoFactory.Create(DeviceConnectionType connectionType, string devicePath)
        {
            var hidInfo = CreateFullyQualifiedHidInfo(connectionType, devicePath);
            if (hidInfo != null)
            {
                return hidInfo;
            }

            return CreateHidInfoFromParsedDevicePath(devicePath);
        }

        /// <summary>
        /// Returns null rather than throwing when any required query fails, which is the signal
        /// Create uses to switch to the fallback.
        /// </summary>
        internal HidInfo? CreateFullyQualifiedHidInfo(DeviceConnectionType connectionType, string devicePath)
        {
            // We can truly query HID attributes only when we can actually open device's file
            // Without HID attributes we have no choice but to figure out VID and PID from the device path and leave rest of the fields with default values

            using var hidFile = _kernel32.CreateFile(devicePath,
                0,
                FILE_SHARE_MODE.FILE_SHARE_READ | FILE_SHARE_MODE.FILE_SHARE_WRITE,
                null,
                FILE_CREATION_DISPOSITION.OPEN_EXISTING,
                FILE_FLAGS_AND_ATTRIBUTES.FILE_FLAG_OVERLAPPED,
                null);

            // Zero desired access is enough for the attribute, preparsed-data and product-string
            // queries. The shared read/write mode leaves other openers of the device unaffected.
            // The handle is disposed on every exit from this method, so only the path and the
            // queried values reach DeviceInfo.
            if (hidFile != null && !hidFile.IsInvalid)
            {
                // Get the Vendor ID, Product ID, and Version Number.
                if (_hidSdi.HidD_GetAttributes(hidFile, out var hidAttributes))
                {
                    var vid = hidAttributes.VendorID;
                    var pid = hidAttributes.ProductID;
                    var versionNumber = hidAttributes.VersionNumber;

                    // VID goes in the high 16 bits and PID in the low 16, so VID 0x1234 with PID
                    // 0x5678 gives 0x12345678.
                    var combinedVidPid = (uint)vid << 16 | pid;

                    // Get the Input/Output/Feature Report Byte Lengths
                    if (_hidSdi.HidD_GetPreparsedData(hidFile, out var preparsedData))
                    {
                        // The finally block frees the preparsed data on every path out of this
                        // try, including the early return with the new HidInfo and a failed
                        // capabilities check.
                        try
                        {
                            var hidPResult = _hidP.HidP_GetCaps(preparsedData, out var hidCaps);
                            // A severity code of 0 is the success severity of an NTSTATUS.
                            // Warnings and errors fall through, and the method ends up returning
                            // null.
                            if (hidPResult.SeverityCode == 0)
                            {
                                var inputReportSize = hidCaps.InputReportByteLength;
                                var outputReportSize = hidCaps.OutputReportByteLength;
                                var featureReportSize = hidCaps.FeatureReportByteLength;

                                var usage = hidCaps.Usage;
                                var usagePage = hidCaps.UsagePage;

                                var productName = "";
                                unsafe
                                {
                                    // The zero-filled buffer holds the maximum name length. The
                                    // string keeps all 128 characters until the trailing NULs are
                                    // trimmed, so "Mouse" followed by 123 NULs becomes "Mouse".
                                    var productNameSpan = new Memory<char>(new char[MAX_NAME_LENGTH]);

                                    // If the product string cannot be read, the device is still
                                    // created, with an empty name.
                                    if (_hidSdi.HidD_GetProductString(hidFile, productNameSpan))
                                    {
                                        productName = productNameSpan.ToString().TrimEnd('\0');
                                    }
                                }

                                // The interface number does not come from the HID attributes, so
                                // even the fully queried route reads it from the path.
                                var interfaceNumber = ParseInterfaceNumberFromDevicePath(devicePath);

                                // Each call consumes a new ID, so the same path reconnected later
                                // gets a different ID.
                                var deviceInfo = new DeviceInfo(devicePath, NextUniqueId())
                                {
                                    ConnectionType = connectionType,
                                    Vid = vid,
                                    Pid = pid,
                                    CombinedVidPid = combinedVidPid,
                                    InterfaceNumber = interfaceNumber,
                                    Usage = usage,
                                    UsagePage = usagePage,
                                    InputReportSize = inputReportSize,
                                    OutputReportSize = outputReportSize,
                                    FeatureReportSize = featureReportSize,
                                    VersionNumber = versionNumber,
                                    ProductName = productName,
                                    ValidHandlePossible = true
                                };
                                return new HidInfo(deviceInfo, _kernel32, _eventWaitHandleFactory, _timeUtils, _testUtils);
                            }
                        }
                        finally
                        {
                            _hidSdi.HidD_FreePreparsedData(preparsedData);
                        }
                    }
                }
            }

            // Reached when the file cannot be opened or any query fails, after the finally block
            // has freed the preparsed data.
            return null;
        }

        /// <summary>
        /// Whatever connection type Create was given, the fallback records Unknown and marks
        /// ValidHandlePossible false. CombinedVidPid, usage, report sizes, version and name keep
        /// their DeviceInfo defaults.
        /// </summary>
        internal HidInfo CreateHidInfoFromParsedDevicePath(string devicePath)
        {
            var vid = ParseVIDFromDevicePath(devicePath);
            var pid = ParsePIDFromDevicePath(devicePath);
            var interfaceNumber = ParseInterfaceNumberFromDevicePath(devicePath);

            var deviceInfo = new DeviceInfo(devicePath, NextUniqueId())
            {
                ConnectionType = DeviceConnectionType.Unknown,
                Vid = vid,
                Pid = pid,
                InterfaceNumber = interfaceNumber,
                ValidHandlePossible = false
            };

            return new HidInfo(deviceInfo, _kernel32, _eventWaitHandleFactory, _timeUtils, _testUtils);
        }

        /// <summary>
        /// Reads the hex digits that follow the first "MI_", so "…&amp;MI_02#…" gives 2. It returns
        /// 0 when the marker is absent or no hex digits follow, because parsing an empty string
        /// fails.
        /// </summary>
        internal static ushort ParseInterfaceNumberFromDevicePath(string devicePath)
        {
            var MI_Index = devicePath.IndexOf("MI_");
            // The length check lets Substring start at the end of the string, which yields an
            // empty tail and therefore 0.
            if (MI_Index != -1 && devicePath.Length >= MI_Index + 3)
            {
                if (ushort.TryParse(
                    new string(
                        devicePath.Substring(MI_Index + 3).TakeWhile(c => char.IsAsciiHexDigit(c)).ToArray()
                    ),
                    NumberStyles.HexNumber, null, out var interfaceNumber))
                {
                    return interfaceNumber;
                }
            }
            return 0;
        }

        /// <summary>
        /// Takes exactly four characters after the first "VID_" and parses them as hex, so
        /// "HID\VID_1234&amp;PID_5678" gives 0x1234. It returns 0 if fewer than four characters
        /// remain or any of them is not a hex digit.
        /// </summary>
        internal static ushort ParseVIDFromDevicePath(string devicePath)
        {
            var vidIndex = devicePath.IndexOf("VID_");
            if (vidIndex != -1 && devicePath.Length >= vidIndex + 4 + 4)
            {
                if (ushort.TryParse(devicePath.Substring(vidIndex + 4, 4), NumberStyles.HexNumber, null, out var vid))
                {
                    return vid;
                }
            }
            return 0; // 0 = invalid VID
        }

        /// <summary>
        /// Same scheme as the VID parser, applied to the first "PID_". "HID\VID_1234&amp;PID_5678"
        /// gives 0x5678.
        /// </summary>
        internal static ushort ParsePIDFromDevicePath(string devicePath)
        {
            var pidIndex = devicePath.IndexOf("PID_");
            if (pidIndex != -1 && devicePath.Length >= pidIndex + 4 + 4)
            {
                if (ushort.TryParse(devicePath.Substring(pidIndex + 4, 4), NumberStyles.HexNumber, null, out var pid))
                {
                    return pid;
                }
            }
            return 0; // 0 = invalid PID
        }

        /// <summary>
        /// The lock makes the increment and the read one step, so concurrent creations from
        /// notification callbacks never get the same ID.
        /// </summary>
        private long NextUniqueId()
        {
            lock (_uniqueIdLock)
            {
                _uniqueIdValue += 1;
                return _uniqueIdValue;
            }
        }
    }
}
