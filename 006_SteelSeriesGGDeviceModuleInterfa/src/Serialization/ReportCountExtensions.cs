/*
 * Describes one group of identical device chunks and sizes their buffers from the device context.
 * ReportInfo holds a group's report types, chunk count, sleep, retry and configuration settings,
 * and its size methods defer to ReportCountExtensions.IndividualBufferSize. DeviceConfiguration
 * builds a configuration only from the settings that are set. The array extensions sum chunk
 * counts and buffer sizes over all groups, so a caller can allocate one buffer covering every
 * chunk.
 */
using System.Diagnostics.CodeAnalysis;
using SteelSeries.GG.DeviceIO.Models;

namespace SteelSeries.GG.DeviceModuleInterface.Serialization;

public record ReportInfo<T> where T : DeviceSerializationContext
{
    public ReportType? OutputType { get; init; }

    public ReportType? InputType { get; init; }

    public required int NumChunks { get; init; }

    public int? SleepLength { get; init; }

    public uint? NumTimeoutRetries { get; init; }

    public int? ConfigurationThrottleMs { get; init; }

    public int? ConfigurationMaxTimeoutMs { get; init; }

    public DeviceConfigurationFileAccess? ConfigurationFileAccess { get; init; }

    public uint? ConfigurationDeviceDefaultTimeoutRetries { get; init; }

    public string Tag { get; init; } = "";

    public int IndividualBufferSize(T context)
    {
        return ReportCountExtensions.IndividualBufferSize(OutputType, InputType, context);
    }

    public int TotalBufferSize(T context)
    {
        // Each chunk in the group gets its own buffer of the same size, so 3 chunks of 65 bytes
        // need 195.
        return IndividualBufferSize(context) * NumChunks;
    }

    public bool HasAnyConfigurationChange()
    {
        return ConfigurationDeviceDefaultTimeoutRetries != null || ConfigurationMaxTimeoutMs != null ||
               ConfigurationFileAccess != null || ConfigurationThrottleMs != null;
    }

    public DeviceConfiguration? DeviceConfiguration()
    {
        // Returns null when no configuration setting is set; otherwise only the set fields are
        // copied onto a new configuration and the rest stay as the new object holds them.
        if (!HasAnyConfigurationChange()) return null;

        DeviceConfiguration config = new();
        if (ConfigurationThrottleMs != null) config.ThrottleMs = ConfigurationThrottleMs.Value;
        if (ConfigurationFileAccess != null) config.FileAccess = ConfigurationFileAccess.Value;
        if (ConfigurationMaxTimeoutMs != null) config.MaxTimeoutMs = ConfigurationMaxTimeoutMs.Value;
        if (ConfigurationDeviceDefaultTimeoutRetries != null)
            config.DefaultTimeoutRetries = ConfigurationDeviceDefaultTimeoutRetries.Value;
        return config;
    }
}

public static class ReportCountExtensions
{
    public static int TotalBufferSize<T>(
        [NotNull] this ReportInfo<T>[] reports,
        [NotNull] T context) where T : DeviceSerializationContext
    {
        return reports.Sum(report => report.TotalBufferSize(context));
    }

    public static int TotalNumChunks<T>(
        [NotNull] this ReportInfo<T>[] reports) where T : DeviceSerializationContext
    {
        return reports.Sum(report => report.NumChunks);
    }

    public static int IndividualBufferSize<T>(ReportType? outputType, ReportType? inputType,
        T context)
        where T : DeviceSerializationContext
    {
        // Feature reports take one byte more than the context's feature size, while input and
        // output reports use their sizes as given; a null or any other type counts as 0.
        int outputSize = outputType switch
        {
            ReportType.OutputReport => context.OutputReportSize,
            ReportType.FeatureReport => context.FeatureReportSize + 1,
            _ => 0
        };
        int inputSize = inputType switch
        {
            ReportType.InputReport => context.InputReportSize,
            ReportType.FeatureReport => context.FeatureReportSize + 1,
            _ => 0
        };
        // Read and write share one buffer, so the larger side decides: an output report of 64 with
        // a feature input of 32 gives max(64, 33) = 64.
        return Math.Max(outputSize, inputSize);
    }
}
