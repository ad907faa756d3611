using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using SteelSeries.GG.DeviceIO.Models;
using SteelSeries.GG.DeviceModuleInterface.Serialization.AttributeProcessing;
using SteelSeries.GG.DeviceModuleInterface.Serialization.Exceptions;

namespace SteelSeries.GG.DeviceModuleInterface.Serialization;

/// <summary>
/// Serialize and Deserialize run under a per-instance lock, so each instance handles one operation
/// at a time and the attribute processors are not shared across threads.
/// </summary>
public abstract record SerializableApiBase<T> : ISerializableApi<T>
    where T : DeviceSerializationContext
{
    private readonly object _serializationLock;

    [field: MaybeNull] public required string Identifier { get; init; }

    public bool ExcludeReportIdFromFirstByte { get; init; }

    protected readonly OutputAttributeProcessor<T> OutputAttributeProcessor;
    private readonly InputAttributeProcessor<T> _inputAttributeProcessor;

    protected SerializableApiBase()
    {
        _serializationLock = new object();
        OutputAttributeProcessor = new OutputAttributeProcessor<T>();
        _inputAttributeProcessor = new InputAttributeProcessor<T>();
    }

    /// <summary>
    /// Perform any preprocessing of the model
    /// </summary>
    /// <param name="context">Context to perform the preprocessing operation in</param>
    protected internal virtual void PreSerialize(T context)
    {
    }

    /// <summary>
    /// Perform any predeserialization operations before the deserialize function is called
    /// </summary>
    /// <param name="context">Context to perform the preprocessing operation in</param>
    protected internal virtual void PreDeserialize(T context)
    {
    }

    /// <summary>
    /// Serializes any custom fields that are not attributes
    /// </summary>
    /// <param name="data">Data chunks for this operation</param>
    /// <param name="context">Context to perform the deserialization in</param>
    /// <returns><b>true</b> if successful; otherwise <b>false</b></returns>
    protected internal virtual bool SerializeCustomFields(Span<DeviceChunk> data, T context)
    {
        return true;
    }

    /// <summary>
    /// Deserializes any custom fields that are not attributes
    /// </summary>
    /// <param name="data">Data chunks that were received from the device</param>
    /// <param name="context">Context to perform the operation in</param>
    /// <returns><b>true</b> if successful; otherwise <b>false</b></returns>
    protected internal virtual bool DeserializeCustomFields(in Span<DeviceChunk> data, T context)
    {
        return true;
    }

    /// <summary>
    /// Provides the required chunks for this model
    /// </summary>
    /// <param name="context">Data context</param>
    /// <returns>Chunks that are required to serialize all chunks</returns>
    protected abstract ReportInfo<T>[] RequiredChunks([DisallowNull] T context);

    public bool Serialize([DisallowNull] T context, out DeviceChunk[] data)
    {
        lock (_serializationLock)
        {
            PreSerializeBuiltin();
            PreSerialize(context);

            List<DeviceChunk> chunks = [];

            ReportInfo<T>[] reports = RequiredChunks(context);
            // When there is nothing to send, data is an empty array and the result is false.
            // PreSerialize has already run by this point.
            if (reports == null || reports.Length == 0 || reports.TotalNumChunks() == 0)
            {
                data = [];
                return false;
            }

            // All chunks take consecutive slices of one array that is sized up front. Changing the
            // per-chunk size without also changing TotalBufferSize would make Slice throw.
            byte[] serializationBuffer = new byte[reports.TotalBufferSize(context)];
            int offset = 0;
            foreach (ReportInfo<T> report in reports)
            {
                for (int i = 0; i < report.NumChunks; i++)
                {
                    int reportBufferSize = report.IndividualBufferSize(context);
                    DeviceChunkHeader chunkHeader = ChunkHeaderFromReportInfo(report, context);
                    Memory<byte> buffer = Array.Empty<byte>();
                    // A chunk of size zero gets no slice and does not advance the offset, so it
                    // never receives the report ID byte.
                    if (reportBufferSize > 0)
                    {
                        // Offset buffer because packets may have custom ID values.
                        buffer = serializationBuffer.AsMemory().Slice(offset, reportBufferSize);
                        offset += reportBufferSize;
                        // Byte 0 of each slice holds the report ID unless
                        // ExcludeReportIdFromFirstByte is set. Attribute offsets should allow for
                        // that byte.
                        if (!ExcludeReportIdFromFirstByte) buffer.Span[0] = context.ReportId;
                    }

                    DeviceConfiguration? config = report.DeviceConfiguration();
                    DeviceChunk chunk = new(chunkHeader, buffer, config, report.SleepLength, report.NumTimeoutRetries)
                        { Tag = report.Tag };
                    chunks.Add(chunk);
                }
            }

            Span<DeviceChunk> chunksSpan = CollectionsMarshal.AsSpan(chunks);

            // Attributes are written before the custom fields, so SerializeCustomFields can
            // overwrite the bytes that attributes wrote.
            OutputAttributeProcessor.ProcessOutputAttributes(this, context, chunksSpan);

            if (!SerializeCustomFields(chunksSpan, context))
            {
                // When custom serialization fails, the chunks built so far are thrown away and the
                // caller gets an empty array.
                data = [];
                return false;
            }

            data = chunks.ToArray();
            return true;
        }
    }

    public bool Deserialize(DeviceChunk[] data, T context)
    {
        lock (_serializationLock)
        {
            PreDeserialize(context);
            bool attributesSuccess =
                _inputAttributeProcessor.ProcessInputAttributes(this, data.AsSpan(), context);
            // Custom fields are only read after the attributes succeed, and the first failure is
            // returned as it is.
            if (!attributesSuccess) return attributesSuccess;
            return DeserializeCustomFields(data.AsSpan(), context);
        }
    }

    /// <summary>
    /// Creates a <see cref="DeviceChunkHeader"/> from a <see cref="ReportInfo{T}"/>
    /// </summary>
    /// <param name="reportInfo">Report info</param>
    /// <param name="context">Context to retrieve information from</param>
    /// <returns>Calculated device chunk header</returns>
    private static DeviceChunkHeader ChunkHeaderFromReportInfo(ReportInfo<T> reportInfo, T context)
    {
        ChunkActions chunkActions = ChunkActions.None;
        int individualReportSize = reportInfo.IndividualBufferSize(context);

        // Send and Receive depend on both a declared type and a size above zero. A Feature type
        // always has a size of at least 1, because of the extra byte.
        if (individualReportSize > 0 && reportInfo.OutputType != null)
        {
            chunkActions |= ChunkActions.Write;
        }

        if (individualReportSize > 0 && reportInfo.InputType != null)
        {
            chunkActions |= ChunkActions.Read;
        }

        // A SleepLength of zero is treated the same as an unset one.
        if (reportInfo.SleepLength != null && reportInfo.SleepLength != 0)
        {
            chunkActions |= ChunkActions.Sleep;
        }

        if (reportInfo.HasAnyConfigurationChange())
        {
            chunkActions |= ChunkActions.Configure;
        }

        // An unset type is reported as ReportType.None.
        return new DeviceChunkHeader(chunkActions, reportInfo.InputType ?? ReportType.None,
            reportInfo.OutputType ?? ReportType.None);
    }

    private void PreSerializeBuiltin()
    {
        OutputAttributeProcessor.PreSerialize(this);
    }
}
