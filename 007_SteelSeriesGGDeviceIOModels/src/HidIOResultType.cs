/*
 * These are the result codes stored in HidIOResult.Type. NoErrorOk (0) is the only success value,
 * and HidIOResult.IsError depends on that.
 */
namespace SteelSeries.GG.DeviceIO.Models;

public enum HidIOResultType
{
	NoErrorOk					= 0,
	ArgumentError				= 1,
	DeviceNotFound				= 2,
	WriteFailed					= 3,
	WriteTimeout				= 4,
	ReadFailed					= 5,
	ReadTimeout					= 6,
	BadBufferSize				= 7,
	OpenHandleFailed			= 8,
	CreateEventFailed			= 9,
	NotYetImplemented			= 10,
	DeviceDisconnected			= 11,
	DeviceExclusivelyLocked		= 12,
	OperationCanceled			= 13,
	MiscError					= 14,
	/// <summary>
	/// The names from here on reuse earlier values, so PathError equals DeviceNotFound (2) and any
	/// switch on Type treats them as the same case.
	/// </summary>
	PathError					= DeviceNotFound,
	InvalidRequest				= ArgumentError,
	InvalidBufferSize			= BadBufferSize,
	OpenDeviceHandleFailed		= OpenHandleFailed,
	OverlappedIOSignallingEventCreationFailed = CreateEventFailed,
	DeviceClosing				= DeviceDisconnected,
	ExclusiveLockHeldTimeout	= DeviceExclusivelyLocked,
	Canceled					= OperationCanceled,
	UnhandledException			= MiscError,
}
