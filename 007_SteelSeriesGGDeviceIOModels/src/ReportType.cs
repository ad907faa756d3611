/*
 * Report kinds a chunk header may name for reading or writing, with None as zero.
 */
namespace SteelSeries.GG.DeviceIO.Models;

public enum ReportType
{
	None						= 0,
	OutputReport				= 1,
	InputReport					= 2,
	FeatureReport				= 3,
	ReturnExistingBuffer		= 4,
}
