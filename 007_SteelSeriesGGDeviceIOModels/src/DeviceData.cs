using System;

namespace SteelSeries.GG.DeviceIO.Models
{
    /// <summary>
    /// Per-device timing, retry and file access settings. The constructor defaults are 10 ms
    /// throttle, 100 ms read timeout, 1 retry, and Read plus Write access.
    /// </summary>
    public record DeviceConfiguration
    {
        /// <summary>
        /// The delay (in milliseconds) between succeeding two reports.
        /// </summary>
        /// <remarks>Currently only the first valid configuration is used when executing a sequence of chunks. Missing properties are set to the default values.</remarks> 
        public int ThrottleMs { get; set; } 
        
        /// <summary>
        /// The maximum timeout (in milliseconds) when reading a report from the device
        /// </summary>
        public int MaxTimeoutMs { get; set; } 

        /// <summary>
        /// The access mode that is used when requesting a file handle.
        /// </summary>
        public DeviceConfigurationFileAccess FileAccess { get; set; } 
        
        /// <summary>
        /// How many times a read or write operation should be retried in case of timeout.
        /// </summary>
        public uint DefaultTimeoutRetries { get; set; } 

        /// <summary>
        /// Overwrites all four settings on target in place. target must not be null.
        /// </summary>
        public void CopyTo(ref DeviceConfiguration target)
        {
            target.ThrottleMs = ThrottleMs;
            target.MaxTimeoutMs = MaxTimeoutMs;
            target.FileAccess = FileAccess;
            target.DefaultTimeoutRetries = DefaultTimeoutRetries;
        }

        public DeviceConfiguration(
            int ThrottleMs = 10, 
            int MaxTimeoutMs = 100, 
            uint DefaultTimeoutRetries = 1, 
            DeviceConfigurationFileAccess FileAccess = 
                DeviceConfigurationFileAccess.Read 
                | DeviceConfigurationFileAccess.Write
        )
        {
            // Parameters share the property names, so this. is needed to assign the properties
            // rather than the parameters.
            this.ThrottleMs = ThrottleMs;
            this.MaxTimeoutMs = MaxTimeoutMs;
            this.DefaultTimeoutRetries = DefaultTimeoutRetries;
            this.FileAccess = FileAccess;
        }
    }

    /// <summary>
    /// Immutable header. The report types say which HID report kind the chunk's read and write use.
    /// </summary>
    public record DeviceChunkHeader
    {
        public ChunkActions Actions { get; }
        public ReportType ReadReportType { get; }
        public ReportType WriteReportType { get; }

        public DeviceChunkHeader(
            ChunkActions actions,
            ReportType readReportType,
            ReportType writeReportType
        )
        {
            Actions = actions;
            ReadReportType = readReportType;
            WriteReportType = writeReportType;
        }
    }

    /// <summary>
    /// One step of a read/write sequence. A null Configuration, SleepLengthMs or NumTimeoutRetries
    /// means this chunk gives no value of its own.
    /// </summary>
    public record DeviceChunk
    {
        public DeviceChunkHeader Header { get; }
        public Memory<byte> Buffer { get; }
        public DeviceConfiguration? Configuration { get; }
        public int? SleepLengthMs { get; }
        public uint? NumTimeoutRetries { get; }
        /// <summary>
        /// Defaults to an empty string and can only be set during initialization.
        /// </summary>
        public string Tag { get; init; } = "";

        public DeviceChunk(
            DeviceChunkHeader header, 
            Memory<byte>? buffer = default, 
            DeviceConfiguration? configuration = null,
            int? sleepLengthMs = default,
            uint? numTimeoutRetries = default
        )
        {
            Header = header;
            // A missing buffer becomes an empty Memory<byte> of length 0.
            Buffer = buffer.GetValueOrDefault();
            Configuration = configuration;
            SleepLengthMs = sleepLengthMs;
            NumTimeoutRetries = numTimeoutRetries;
        }
    }
}
