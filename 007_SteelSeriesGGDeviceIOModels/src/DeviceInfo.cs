/*
 * Describes one device interface: its path and unique id are fixed once at construction, while the
 * connection, vendor and product ids, interface, usage, report sizes and version are settable
 * properties filled in afterwards.
 */
using System;
using System.Runtime.CompilerServices;

namespace SteelSeries.GG.DeviceIO.Models
{
    public record DeviceInfo
    {
        /// <summary>
        /// Because this is a record, equality compares these readonly fields as well as every
        /// property, so two instances match only when all values agree.
        /// </summary>
        public readonly string DevicePath;
        public readonly long UniqueId;
        public DeviceConnectionType ConnectionType { get; set; }
        public string ProductName { get; set; } = string.Empty;
        public UInt16 Vid { get; set; }
        public UInt16 Pid { get; set; }
        public UInt32 CombinedVidPid { get; set; }
        public UInt16 InterfaceNumber { get; set; }
        public UInt16 Usage { get; set; }
        public UInt16 UsagePage { get; set; }
        public UInt16 InputReportSize { get; set; }
        public UInt16 OutputReportSize { get; set; }
        public UInt16 FeatureReportSize { get; set; }
        public UInt16 VersionNumber { get; set; }
        public bool ValidHandlePossible { get; set; }

        public DeviceInfo(string devicePath, long uniqueId)
        {
            DevicePath = devicePath;
            UniqueId = uniqueId;
        }
    }
}
