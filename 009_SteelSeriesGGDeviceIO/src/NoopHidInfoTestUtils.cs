/*
 * Implements the per-chunk preprocessing callback as an empty method, so chunk processing proceeds
 * unchanged.
 */
using SteelSeries.GG.DeviceIO.InternalInterfaces;
using SteelSeries.GG.DeviceIO.Models;

namespace SteelSeries.GG.DeviceIO
{
    internal sealed class NoopHidInfoTestUtils : IHidInfoTestUtils
    {
        public void PreProcessChunkCallback(int chunkIndex, ChunkActions actions, ReportType inputReportType, ReportType outputReportType)
        {
        }
    }
}
