using System;
using System.Collections.Generic;

namespace SteelSeries.GG.DeviceIO.Models
{
    /// <summary>
    /// One device to match by vendor id, product id and connection type.
    /// </summary>
    public record IndividualFilter
    {
        public UInt32 Vid { get; set; }
        public UInt32 Pid { get; set; }
        public DeviceConnectionType ConnectionType { get; set; }
    }

    /// <summary>
    /// With all defaults, no devices are added explicitly and no file handle is required.
    /// AdditionalDevices starts as an empty array.
    /// </summary>
    public record DeviceFilterParams()
    {
        /// <summary>
        /// Determines whether all known SteelSeries devices, specified in e.g. the known_devices.json file, will
        /// be included. In addition, if this is true, it will mark all such device known as a device that doesn't
        /// need an explicit file handle to do I/O with; if all devices with handles are desired to be found set this to false
        /// </summary>
        public bool IncludeAllSteelSeriesDevices { get; set; } = false;

        /// <summary>
        /// Determines whether devices list with vd/pid and connection type are required to have a file handle
        /// (e.g. devices requiring a specific interface number for I/O). Setting this to true will filter out all
        /// devices that currently needs a valid file handle to do I/O with
        /// </summary>
        public bool RequireFileHandle { get; set; } = false;

        /// <summary>
        /// Additional device(s) to explicitly match against for a device of interest
        /// </summary>
        public IEnumerable<IndividualFilter> AdditionalDevices { get; set; } = Array.Empty<IndividualFilter>();
    }
}
