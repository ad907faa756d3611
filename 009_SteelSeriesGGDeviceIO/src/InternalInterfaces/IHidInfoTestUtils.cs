/*
 * Callback signature taking a chunk index, its ChunkActions and the input and output ReportType.
 */
using SteelSeries.GG.DeviceIO.Models;

namespace SteelSeries.GG.DeviceIO.InternalInterfaces;

internal interface IHidInfoTestUtils
{
    void PreProcessChunkCallback(int chunkIndex, ChunkActions actions, ReportType inputReportType, ReportType outputReportType);
}
