/*
 * Runs ordered batches of chunks against one Windows HID device through a handle opened for
 * overlapped IO. IO walks the chunks in order. Each chunk takes a zero-wait read lock on
 * ExclusiveOperationLock, may replace the configuration, opens the handle lazily, and then writes,
 * reads or does both under _criticalSection before an optional sleep. Each device call creates its
 * own event, issues WriteFile, ReadFile or DeviceIoControl, and goes through
 * WaitForOverlappedCompletion, which waits on that event and the cancellation token with growing
 * retry timeouts and then checks the byte count. _lastCommandTimestamp and ThrottleMs space out
 * successive commands, and problems come back as HidIOResult values carrying the chunk index.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Windows.Win32.Foundation;
using Windows.Win32.Storage.FileSystem;
using SteelSeries.GG.DeviceIO.InternalInterfaces;
using SteelSeries.GG.DeviceIO.Models;
using SteelSeries.GG.DeviceIO.WindowsAPI.InternalInterfaces;

namespace SteelSeries.GG.DeviceIO
{
	/// <summary>
	/// Implementation of IHidInfo for Windows.  Contains methods for specifying timeout parameters and for communicating
	/// with a HID device using HidD Overlapped IO methods.
	/// </summary>
	internal sealed class HidInfo : IHidInfo, IDisposable
	{
		/// <summary>
		/// Used only by the default arms of the report-type switches, for values outside the named
		/// ReportType members.
		/// </summary>
		private static readonly string s_invalidEnumValueFormatString = "Report type value {0} is invalid";
		/// <summary>
		/// Sleeps longer than this are cut into slices of at most this many milliseconds by
		/// LongSleepHelper, so a pending exclusive lock can end them early; ThrottleWait also goes
		/// through the same Sleep path.
		/// </summary>
		internal static readonly int s_maximumSingleSleepMs = 100;

		// IOCTL codes for reading and writing feature reports
		private const uint HidD_GetFeature = IKernel32.IOCTL_HID_GET_FEATURE;
		/// <summary>
		/// Both codes are passed to DeviceIoControl: the get code fills the caller's buffer as
		/// output, and the set code sends it as input.
		/// </summary>
		private const uint HidD_SetFeature = IKernel32.IOCTL_HID_SET_FEATURE;

		// Private variables
		private readonly IKernel32 _kernel32;
		/// <summary>
		/// Wraps native events in IEventWaitHandle objects and performs the WaitAny calls used for
		/// overlapped completion.
		/// </summary>
		private readonly IEventWaitHandleFactory _eventWaitHandleFactory;
		private readonly ITimeUtils _timeUtils;
		/// <summary>
		/// Receives a callback before every chunk, with its index, actions and read/write report
		/// types.
		/// </summary>
		private readonly IHidInfoTestUtils _testUtils;
		/// <summary>
		/// Supplies the device path for CreateFile and the report sizes used both for the minimum
		/// buffer checks and for the expected transfer lengths.
		/// </summary>
		private readonly DeviceInfo _deviceInfo;

		// Default unless overridden by a configure chunk
		private DeviceConfiguration _configuration;

		// HidD overlapped IO variable
		private readonly object _criticalSection = new();
		/// <summary>
		/// A default SafeFileHandle holds a zero handle and so reports IsInvalid, which makes the
		/// first OpenDeviceHandle call really open the device; Configure and Dispose close it, and
		/// IsClosed then triggers a reopen.
		/// </summary>
		private SafeFileHandle _deviceHandle = new();

		// Throttle variable
		private long _lastCommandTimestamp;

		// Atomic flag and locks
		private bool _disposalStarted;
		/// <summary>
		/// Each chunk holds a read lock for its whole run; a thread taking the write lock stops new
		/// chunks from starting and can end long sleeps. Recursion support lets the write-lock
		/// holder still take read locks and so run chunks itself.
		/// </summary>
		public ReaderWriterLockSlim ExclusiveOperationLock { get; }

		/// <summary>
		/// Stores the collaborators and sets a default read/write configuration; no device handle
		/// is opened until a chunk needs one.
		/// </summary>
		internal HidInfo(DeviceInfo deviceInfo,
			IKernel32 kernel32,
			IEventWaitHandleFactory eventWaitHandleFactory,
			ITimeUtils timeUtils,
			IHidInfoTestUtils testUtils)
		{
			_deviceInfo = deviceInfo;
			_kernel32 = kernel32;
			_eventWaitHandleFactory = eventWaitHandleFactory;
			_timeUtils = timeUtils;
			_testUtils = testUtils;

			// Default file access is read/write
			_configuration = new DeviceConfiguration(
				10,
				100,
				1u,
				DeviceConfigurationFileAccess.Write | DeviceConfigurationFileAccess.Read);

			// Lock which is held during certain atomic operations, no overlapping I/O can occur while held
			ExclusiveOperationLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
		}

		/// <summary>
		/// Suppresses finalization after releasing the handle and the lock.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Runs its body once: a second call finds _disposalStarted set and returns, and a call
		/// with disposing false does nothing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (_disposalStarted || !disposing)
			{
				return;
			}

			_disposalStarted = true;

			// Cancels pending IO on the handle before closing it, so overlapped waits in other
			// threads can complete.
			CloseDeviceHandle();

			// Once the lock is disposed, TryEnterReadLock throws ObjectDisposedException, which
			// ProcessOneChunk and LongSleepHelper turn into DeviceClosing results.
			ExclusiveOperationLock.Dispose();
		}

		public DeviceInfo GetDeviceInfo()
		{
			return _deviceInfo;
		}

		/// <summary>
		/// Returns the live configuration, which any Configure chunk can overwrite.
		/// </summary>
		public DeviceConfiguration GetConfiguration()
		{
			return _configuration;
		}

		/// <summary>
		/// Processes the chunks in order.  Each chunk may configure the handler, write and/or read an output, input or
		/// feature report, and sleep afterwards.  Processing stops at the first chunk that returns an error.
		/// </summary>
		/// <param name="chunks">Buffers and chunk configurations, processed in order</param>
		/// <param name="cancellationToken">External cancellation token that can cancel calls awaiting completion</param>
		public HidIOResult IO(DeviceChunk[] chunks, CancellationToken cancellationToken)
		{
			// Stays NoError for an empty array, so zero chunks succeed without touching the
			// device.
			var result = HidIOResult.NoError;

			for (var chunkIndex = 0; chunkIndex < chunks.Length; chunkIndex++)
			{
				var chunk = chunks[chunkIndex];

				// The hook runs before the chunk's lock is taken, so it sees every chunk,
				// including those that then fail.
				_testUtils.PreProcessChunkCallback(
					chunkIndex, chunk.Header.Actions, chunk.Header.ReadReportType, chunk.Header.WriteReportType);

				result = ProcessOneChunk(chunk, chunkIndex, cancellationToken);
				// The first error ends the batch; later chunks are not run, and the result carries
				// the failing chunk's index.
				if (result.IsError())
				{
					return result;
				}
			}

			// On success, this is the last chunk's result.
			return result;
		}

		/// <summary>
		/// Wraps one chunk in a read lock on ExclusiveOperationLock and converts cancellation and
		/// any other exception into HidIOResult values.
		/// </summary>
		private HidIOResult ProcessOneChunk(DeviceChunk chunk, int chunkIndex, CancellationToken cancellationToken)
		{
			try
			{
				// For chunk 0 the exclusive lock was already busy when the batch began; for a
				// later chunk it was taken between chunks.
				var errString = chunkIndex == 0 ? "Exclusive lock currently held" : "Interrupted by an exclusive lock acquisition";
				// A zero timeout means the chunk never waits: while a writer holds or waits for
				// the lock, the chunk fails at once with ExclusiveLockHeldTimeout.
				if (!ExclusiveOperationLock.TryEnterReadLock(0))
				{
					return new HidIOResult(
						HidIOResultType.ExclusiveLockHeldTimeout,
						chunkIndex,
						errString);
				}
			}
			catch (ObjectDisposedException)
			{
				// TryEnterReadLock throws here only after Dispose has disposed the lock.
				return new HidIOResult(
					HidIOResultType.DeviceClosing,
					chunkIndex,
					"Device is being disposed, it has probably been disconnected");
			}

			// This try begins only after the read lock is held, so the finally below always
			// releases a lock that was really taken.
			try
			{
				var result = ConfigureIfFlagged(chunk, chunkIndex);
				if (result.IsError())
				{
					return result;
				}

				return WriteAndReadAndSleepIfFlagged(chunk, chunkIndex, cancellationToken);
			}
			catch (OperationCanceledException) // OperationCanceledException does not derive from TaskCanceledException
			{
				// Cancellation reaches here from ThrowIfCancellationRequested in WaitForIo,
				// rethrown by TryWaitForIO, or from the sleep helpers given the token.
				return new HidIOResult(HidIOResultType.Canceled, chunkIndex, "Operation canceled");
			}
			catch (Exception ex)
			{
				// Any other exception becomes UnhandledException with only its message kept.
				return new HidIOResult(HidIOResultType.UnhandledException, chunkIndex, ex.Message);
			}
			finally
			{
				ExclusiveOperationLock.ExitReadLock();
			}
		}

		private HidIOResult ConfigureIfFlagged(DeviceChunk chunk, int chunkIndex)
		{
			// Configuration is applied before any IO in the same chunk, so a chunk can change its
			// own timeouts and access mode.
			if (chunk.Header.Actions.HasFlag(ChunkActions.Configure))
			{
				return Configure(chunk, chunkIndex);
			}

			return HidIOResult.NoError;
		}

		/// <summary>
		/// Validates the new configuration before copying any of it, so an invalid chunk leaves the
		/// current settings unchanged.
		/// </summary>
		private HidIOResult Configure(DeviceChunk chunk, int chunkIndex)
		{
			if (chunk.Configuration == null)
			{
				return new HidIOResult(HidIOResultType.InvalidRequest, chunkIndex, "Configure flag set but Configuration is null");
			}

			// -1 passes because it is the infinite wait value for WaitAny; anything lower is
			// rejected.
			if (chunk.Configuration.MaxTimeoutMs < -1)
			{
				return new HidIOResult(HidIOResultType.InvalidRequest, chunkIndex, "Max timeout must be >= -1");
			}

			if (chunk.Configuration.ThrottleMs < 0)
			{
				return new HidIOResult(HidIOResultType.InvalidRequest, chunkIndex, "Throttle must be >= 0 (cannot be infinite)");
			}

			// Close the device handle only when the file access changes, so it gets reopened with the new access
			var pastFileAccess = _configuration.FileAccess;

			// CopyTo overwrites the fields of _configuration in place through the ref.
			chunk.Configuration.CopyTo(ref _configuration);

			// Only a change in access mode closes the handle; the next write or read then reopens
			// it in OpenDeviceHandle with the new access bits. Other setting changes keep the open
			// handle.
			if (pastFileAccess != _configuration.FileAccess)
			{
				CloseDeviceHandle();
			}

			return HidIOResult.NoError;
		}

		private HidIOResult WriteAndReadAndSleepIfFlagged(DeviceChunk chunk, int chunkIndex, CancellationToken cancellationToken)
		{
			var isWrite = chunk.Header.Actions.HasFlag(ChunkActions.Write);
			var isRead = chunk.Header.Actions.HasFlag(ChunkActions.Read);
			// ReturnExistingBuffer reads hand back the caller's buffer untouched, so they alone
			// need no open handle.
			var isReadNotExistingBuffer = isRead && chunk.Header.ReadReportType != ReportType.ReturnExistingBuffer;

			var isSleep = chunk.Header.Actions.HasFlag(ChunkActions.Sleep);

			// Open device if necessary
			if (isReadNotExistingBuffer || isWrite)
			{
				// Opens the handle lazily; an open failure ends the chunk before any lock or
				// throttle is taken.
				var openResult = OpenDeviceHandle();
				if (openResult.IsError())
				{
					return openResult;
				}
			}

			// Write plus Read takes the combined path, so the read cannot be separated from its
			// write by another thread's command.
			if (isWrite && isRead)
			{
				return AtomicWriteRead(chunk, chunkIndex, cancellationToken); // Sleeps last
			}
			if (isWrite)
			{
				return Write(chunk, chunkIndex, cancellationToken); // Sleeps last
			}
			if (isRead)
			{
				return Read(chunk, chunkIndex, cancellationToken); // Sleeps last
			}
			// A chunk that only sleeps still goes through the Sleep flag and length checks.
			if (isSleep)
			{
				return SleepIfFlagged(chunk, chunkIndex, cancellationToken);
			}

			// A chunk with no IO or sleep flags succeeds without effect.
			return HidIOResult.NoError;
		}

		/// <summary>
		/// <para>
		/// Writes a buffer to an output report or feature report using HidD API Overlapped IO methods
		/// </para>
		/// </summary>
		/// <param name="chunk">Write buffer, must be in a nonempty assigned buffer with at least as many elements as the required output report size</param>
		/// <param name="chunkIndex">Index of the currently processed chunk</param>
		/// <param name="cancellationToken">External cancellation token that can cancel calls awaiting completion</param>
		private HidIOResult Write(DeviceChunk chunk, int chunkIndex, CancellationToken cancellationToken)
		{
			// The same buffer is both validated here and checked again against the report size in
			// the helper.
			var buffer = chunk.Buffer;

			if (buffer.IsEmpty)
			{
				return new HidIOResult(HidIOResultType.InvalidRequest, chunkIndex, "Write flag set but Buffer is zero length");
			}

			// The retry count is fixed before the lock is taken.
			var numTimeoutRetries = GetNumTimeoutRetries(chunk);

			// Holding _criticalSection through throttle, flush, write and sleep keeps other
			// threads from issuing device commands in between.
			lock (_criticalSection)
			{
				// Waits out the remainder of ThrottleMs since the previous command before anything
				// is sent.
				ThrottleWait(cancellationToken);

				// Discards input reports already queued, so a later read does not return data from
				// before this write.
				FlushReadBuffer(cancellationToken);

				// Make write call
				var writeResult = chunk.Header.WriteReportType switch
				{
					ReportType.OutputReport =>
						OutputReportHelper(buffer, chunkIndex, numTimeoutRetries, cancellationToken),
					ReportType.FeatureReport =>
						WriteFeatureReportHelper(buffer, chunkIndex, numTimeoutRetries, cancellationToken),
					ReportType.ReturnExistingBuffer =>
						new HidIOResult(HidIOResultType.InvalidRequest, chunkIndex, "Report type ReturnExistingBuffer is not supported for writes"),
					ReportType.InputReport =>
						new HidIOResult(HidIOResultType.InvalidRequest, chunkIndex, "Report type InputReport is not supported for writes"),
					ReportType.None =>
						new HidIOResult(HidIOResultType.InvalidRequest, chunkIndex, "Report type None is not supported for writes"),
					_ =>
						new HidIOResult(HidIOResultType.InvalidRequest, chunkIndex, string.Format(s_invalidEnumValueFormatString, chunk.Header.WriteReportType))
				};

				// The timestamp is refreshed even when the write failed, so the throttle counts
				// from this attempt either way.
				_lastCommandTimestamp = _timeUtils.GetTimestamp();

				if (writeResult.IsError())
				{
					return writeResult;
				}

				// The sleep runs while the lock is still held, so it delays other threads'
				// commands as well.
				return SleepIfFlagged(chunk, chunkIndex, cancellationToken);
			}
		}
		/// <summary>
		/// Write then read under one lock hold, with the buffer used as both the request and the
		/// response.
		/// </summary>
		private HidIOResult AtomicWriteRead(DeviceChunk chunk, int chunkIndex, CancellationToken cancellationToken)
		{
			var buffer = chunk.Buffer;

			if (buffer.IsEmpty)
			{
				return new HidIOResult(HidIOResultType.InvalidRequest, chunkIndex, "Read and Write flags set but Buffer is zero length");
			}

			// The retry count applies to both the write and the read.
			var numTimeoutRetries = GetNumTimeoutRetries(chunk);
			byte reportId;

			lock (_criticalSection)
			{
				ThrottleWait(cancellationToken);

				FlushReadBuffer(cancellationToken);

				// Make write call
				var writeResult = chunk.Header.WriteReportType switch
				{
					ReportType.OutputReport  =>
						OutputReportHelper(buffer, chunkIndex, numTimeoutRetries, cancellationToken),
					ReportType.FeatureReport =>
						WriteFeatureReportHelper(buffer, chunkIndex, numTimeoutRetries, cancellationToken),
					ReportType.ReturnExistingBuffer =>
						new HidIOResult(HidIOResultType.InvalidRequest, chunkIndex, "Report type ReturnExistingBuffer is not supported for writes"),
					ReportType.InputReport =>
						new HidIOResult(HidIOResultType.InvalidRequest, chunkIndex, "Report type InputReport is not supported for writes"),
					ReportType.None =>
						new HidIOResult(HidIOResultType.InvalidRequest, chunkIndex, "Report type None is not supported for writes"),
					_ =>
						new HidIOResult(HidIOResultType.InvalidRequest, chunkIndex, string.Format(s_invalidEnumValueFormatString, chunk.Header.WriteReportType))
				};
 
				// A failed write skips the read entirely, so the buffer keeps its written
				// contents.
				if (writeResult.IsError())
				{
					return writeResult;
				}

				// Clear the buffer before reading; a feature report read keeps the report id in the first byte
				reportId = buffer.Span[0];
				// Clears the whole buffer, so no written bytes can be mistaken for response data.
				buffer.Span.Clear();

				// Only a feature report read gets a second throttle wait between write and read;
				// it also gets its report ID back in byte 0. An input report read follows the
				// write at once.
				if (chunk.Header.ReadReportType == ReportType.FeatureReport)
				{
					_lastCommandTimestamp = _timeUtils.GetTimestamp();
					ThrottleWait(cancellationToken);

					buffer.Span[0] = reportId;
				}

				// InputReport reads use the configured MaxTimeoutMs, unlike the zero timeout used
				// when flushing.
				var readResult = chunk.Header.ReadReportType switch
				{
					ReportType.InputReport   => ReadInputReportHelper(buffer, chunkIndex, _configuration.MaxTimeoutMs, numTimeoutRetries, cancellationToken),
					ReportType.FeatureReport => ReadFeatureReportHelper(buffer, chunkIndex, numTimeoutRetries, cancellationToken),
					ReportType.ReturnExistingBuffer =>
						new HidIOResult(HidIOResultType.InvalidRequest, chunkIndex, "Report type ReturnExistingBuffer is not supported for write/read"),
					ReportType.OutputReport =>
						new HidIOResult(HidIOResultType.InvalidRequest, chunkIndex, "Report type OutputReport is not supported for reads"),
					ReportType.None =>
						new HidIOResult(HidIOResultType.InvalidRequest, chunkIndex, "Report type None is not supported for reads"),
					_ =>
						new HidIOResult(HidIOResultType.InvalidRequest, chunkIndex, string.Format(s_invalidEnumValueFormatString, chunk.Header.ReadReportType))
				};

				// Records the end of the read as the last command time for the next throttle wait.
				_lastCommandTimestamp = _timeUtils.GetTimestamp();

				if (readResult.IsError())
				{
					return readResult;
				}

				return SleepIfFlagged(chunk, chunkIndex, cancellationToken);
			}
		}

		/// <summary>
		/// Unlike the write paths, a plain read does not flush queued input reports, so it can
		/// return one that arrived earlier.
		/// </summary>
		private HidIOResult Read(DeviceChunk chunk, int chunkIndex, CancellationToken cancellationToken)
		{
			var buffer = chunk.Buffer;

			if (buffer.IsEmpty)
			{
				return new HidIOResult(HidIOResultType.InvalidRequest, chunkIndex, "Read flag set but Buffer is zero length");
			}

			var numTimeoutRetries = GetNumTimeoutRetries(chunk);

			lock (_criticalSection)
			{
				// Throttling applies even to ReturnExistingBuffer, which does no device IO.
				ThrottleWait(cancellationToken);

				// ReturnExistingBuffer succeeds without touching the buffer, leaving whatever the
				// caller put there.
				var result = chunk.Header.ReadReportType switch
				{
					ReportType.InputReport =>
						ReadInputReportHelper(buffer, chunkIndex, _configuration.MaxTimeoutMs, numTimeoutRetries, cancellationToken),
					ReportType.FeatureReport =>
						ReadFeatureReportHelper(buffer, chunkIndex, numTimeoutRetries, cancellationToken),
					ReportType.ReturnExistingBuffer =>
						HidIOResult.NoError,
					ReportType.OutputReport =>
						new HidIOResult(HidIOResultType.InvalidRequest, chunkIndex, "Report type OutputReport is not supported for reads"),
					ReportType.None =>
						new HidIOResult(HidIOResultType.InvalidRequest, chunkIndex, "Report type None is not supported for reads"),
					_ =>
						new HidIOResult(HidIOResultType.InvalidRequest, chunkIndex, string.Format(s_invalidEnumValueFormatString, chunk.Header.ReadReportType))
				};

				// Refreshed on every branch, including invalid report types, before the result is
				// checked.
				_lastCommandTimestamp = _timeUtils.GetTimestamp();

				if (result.IsError())
				{
					return result;
				}

				return SleepIfFlagged(chunk, chunkIndex, cancellationToken);
			}
		}

		// If sleep is flagged, but a sleep length isn't specified, it returns an
		//  InvalidRequest HidIOResult
		private HidIOResult SleepIfFlagged(DeviceChunk chunk, int chunkIndex, CancellationToken cancellationToken)
		{
			// Without the Sleep flag the sleep length is ignored, even if set.
			if (!chunk.Header.Actions.HasFlag(ChunkActions.Sleep))
			{
				return HidIOResult.NoError;
			}

			// `is not > 0` rejects null as well as zero and negative lengths.
			if (chunk.SleepLengthMs is not > 0)
			{
				return new HidIOResult(HidIOResultType.InvalidRequest, chunkIndex, "Sleep length must be configured as a positive integer if Sleep action is set");
			}

			// The cast is safe here because the check above proved a positive value.
			return Sleep((int)chunk.SleepLengthMs!, chunkIndex, cancellationToken);
		}

		// Short sleeps use a high resolution wait, long sleeps are split so an exclusive lock acquisition can interrupt them
        private HidIOResult Sleep(int sleepLengthMs, int chunkIndex, CancellationToken cancellationToken)
        {
	        // Monitor locks are reentrant, so callers already holding _criticalSection, such as
	        // Write and ThrottleWait, can enter again.
	        lock (_criticalSection)
	        {
		        // ThrottleWait can pass a non-positive length; it is treated as no wait.
		        if (sleepLengthMs <= 0)
		        {
			        return HidIOResult.NoError;
		        }
		        // Short sleeps - use a high resolution wait, otherwise sleep will be heavily skewed by the default timer resolution
		        if (sleepLengthMs <= 1 + ITimeUtils.DefaultWindowsTimerResolutionMs) // + 1 allows caller a known wait resolution of ~= 1ms
		        {
			        try
			        {
				        // An InvalidOperationException from the high-resolution wait falls through
				        // to a plain sleep of the same length.
				        _timeUtils.HighResolutionWait(sleepLengthMs, cancellationToken);
				        return HidIOResult.NoError;
			        }
			        catch (InvalidOperationException)
			        {
				        // High resolution wait not available, fall back to a regular sleep
				        _timeUtils.Sleep(sleepLengthMs, cancellationToken);
				        return HidIOResult.NoError;
			        }
                }

		        // IsWriteLockHeld is per thread: when this thread holds the exclusive lock, no one
		        // else can take it, so slicing is pointless and the whole length is slept at once.
		        if (sleepLengthMs <= s_maximumSingleSleepMs || ExclusiveOperationLock.IsWriteLockHeld)
		        {
			        _timeUtils.Sleep(sleepLengthMs, cancellationToken);
			        return HidIOResult.NoError;
		        }

				// Exclusive lock isn't held and we want to sleep for more than the maximum allowed single sleep length
		        return LongSleepHelper(sleepLengthMs, chunkIndex, cancellationToken);
	        }
        }

        // Allows for cancellation and returns timeout if an exclusive lock is being acquired
        private HidIOResult LongSleepHelper(int sleepLengthMs, int chunkIndex, CancellationToken cancellationToken)
        {
	        // Remaining time is worked out from the real elapsed time rather than by adding up
	        // slice lengths, so overshoot in one slice shortens the next.
	        var startTimestamp = _timeUtils.GetTimestamp();
	        double remainingSleepLengthMs = sleepLengthMs;
            do
            {
	            // For example, 250 ms sleeps in slices of 100, 100 and about 50 ms, with the last
	            // slice set by the time measured after the second.
	            var waitItrMs = remainingSleepLengthMs > s_maximumSingleSleepMs
		            ? s_maximumSingleSleepMs
		            : (int)remainingSleepLengthMs;

                _timeUtils.Sleep(waitItrMs, cancellationToken);

                try
                {
	                // After each slice, a zero-timeout read-lock probe checks for exclusive lock
	                // activity; if the probe fails, the sleep ends early with
	                // ExclusiveLockHeldTimeout.
	                if (!ExclusiveOperationLock.TryEnterReadLock(0))
	                {
		                return new HidIOResult(
			                HidIOResultType.ExclusiveLockHeldTimeout,
			                chunkIndex,
			                "Interrupted by an exclusive lock acquisition");
	                }

	                // A successful probe is released at once; it only tests the lock.
	                ExclusiveOperationLock.ExitReadLock();
                }
                catch (ObjectDisposedException)
                {
	                return new HidIOResult(
		                HidIOResultType.DeviceClosing,
		                chunkIndex,
		                "Device is being disposed, it has probably been disconnected");
                }

                var now = _timeUtils.GetTimestamp();
                // The remaining time is truncated to whole milliseconds; the loop stops once it
                // reaches zero or below.
                remainingSleepLengthMs = (int)(sleepLengthMs - _timeUtils.GetElapsedTime(startTimestamp, now).TotalMilliseconds);
            } while (remainingSleepLengthMs > 0);

            return HidIOResult.NoError;
        }

        /// <summary>
        /// Sends the buffer as an output report with WriteFile; the transfer must move exactly
        /// OutputReportSize bytes.
        /// </summary>
        private HidIOResult OutputReportHelper(Memory<byte> buffer, int chunkIndex, uint numTimeoutRetries, CancellationToken cancellationToken)
		{
			// A buffer shorter than the report is rejected before any handle or event is used.
			if (buffer.Length < _deviceInfo.OutputReportSize)
			{
				return new HidIOResult(
					HidIOResultType.InvalidBufferSize,
					chunkIndex,
					$"Buffer size {buffer.Length} smaller than required output report size {_deviceInfo.OutputReportSize}");
			}

			lock (_criticalSection)
			{
				try
				{
					// Each call gets its own event, stored in the OVERLAPPED, so completions of
					// separate operations cannot signal each other.
					var hEvent = CreateOverlappedEvent(out var overlapped);

                    // The native event goes into a SafeWaitHandle created with ownsHandle true, so
                    // disposing the handle closes the event.
                    using (var @event = _eventWaitHandleFactory.Create(
						new EventWaitHandle(false, EventResetMode.AutoReset) { SafeWaitHandle = new SafeWaitHandle(hEvent, true) }))
					{
						// On an overlapped handle WriteFile may finish at once (true) or return
						// false with ERROR_IO_PENDING; both cases go to
						// WaitForOverlappedCompletion.
						var bResult = _kernel32.WriteFile(_deviceHandle, buffer, out _, ref overlapped);

						var lastError = 0;
						if (!bResult)
						{
							// The error code is read right after the failing call, before any
							// other call could overwrite it.
							lastError = _kernel32.GetLastWin32Error();
						}

						var completionParams = new OverlappedCompletionParams
						{
							OperationReturnCode = bResult,
							OperationErrorCode = lastError,
							ChunkIndex = chunkIndex,
							IsWrite = true,
							ExpectedLength = _deviceInfo.OutputReportSize,
							MaxTimeout = _configuration.MaxTimeoutMs,
							NumTimeoutRetries = numTimeoutRetries
						};

                        // The wait and byte-count check happen inside the using, so the event
                        // stays open until the operation is settled.
                        return WaitForOverlappedCompletion(completionParams, @event, ref overlapped, cancellationToken);
					}
				}
				catch (CreateEventException ex)
				{
					// Event creation failed before any IO was issued; this result carries no chunk
					// index.
					return new HidIOResult(HidIOResultType.OverlappedIOSignallingEventCreationFailed, message: ex.ToString(), win32ErrorCode: ex.Win32ErrorCode);
				}
			}
		}

        // Reads and discards pending input reports until a read fails or times out
        private void FlushReadBuffer(CancellationToken cancellationToken)
        {
            // The scratch buffer is sized to one input report, which is the minimum
            // ReadInputReportHelper accepts.
            var scratchBuffer = new byte[_deviceInfo.InputReportSize];

            bool readFailed;
            do
            {
                // Timeout 0 and zero retries make each read succeed only if a report is already
                // waiting; the first empty wait times out, cancels the read and ends the loop. Any
                // other error also ends it, and -1 marks results that belong to no chunk.
                readFailed = ReadInputReportHelper(scratchBuffer, -1, default, default, cancellationToken)
                    .IsError();
            } while (!readFailed);
        }

        /// <summary>
        /// Takes the timeout as a parameter, unlike the other helpers, so the flush can use zero
        /// while normal reads use MaxTimeoutMs.
        /// </summary>
        private HidIOResult ReadInputReportHelper(Memory<byte> buffer, int chunkIndex, int maxTimeoutMs, uint numTimeoutRetries, CancellationToken cancellationToken)
        {
	        if (buffer.Length < _deviceInfo.InputReportSize)
	        {
		        return new HidIOResult(
			        HidIOResultType.InvalidBufferSize,
			        chunkIndex,
			        $"Buffer size {buffer.Length} smaller than required input report size {_deviceInfo.InputReportSize}");
	        }

			lock (_criticalSection)
			{
				try
				{
					var hEvent = CreateOverlappedEvent(out var overlapped);

                    using (var @event = _eventWaitHandleFactory.Create(
						new EventWaitHandle(false, EventResetMode.AutoReset) { SafeWaitHandle = new SafeWaitHandle(hEvent, true) }))
					{
						// Reads one input report into the caller's buffer; completion must report
						// exactly InputReportSize bytes.
						var bResult = _kernel32.ReadFile(_deviceHandle, buffer, out _, ref overlapped);

						var lastError = 0;
						if (!bResult)
						{
							lastError = _kernel32.GetLastWin32Error();
						}

						var completionParams = new OverlappedCompletionParams
						{
							OperationReturnCode = bResult,
							OperationErrorCode = lastError,
							ChunkIndex = chunkIndex,
							IsWrite = false,
							ExpectedLength = _deviceInfo.InputReportSize,
							MaxTimeout = maxTimeoutMs,
							NumTimeoutRetries = numTimeoutRetries
						};

                        return WaitForOverlappedCompletion(completionParams, @event, ref overlapped, cancellationToken);
					}
				}
				catch (CreateEventException ex)
				{
					return new HidIOResult(HidIOResultType.OverlappedIOSignallingEventCreationFailed, message: ex.ToString(), win32ErrorCode: ex.Win32ErrorCode);
				}
			}
        }

		/// <summary>
		/// Issues the get-feature IOCTL with no input and the caller's buffer as output; byte 0 of
		/// the buffer is prepared by the caller.
		/// </summary>
		private HidIOResult ReadFeatureReportHelper(Memory<byte> buffer, int chunkIndex, uint numTimeoutRetries, CancellationToken cancellationToken)
		{
			if (buffer.Length < _deviceInfo.FeatureReportSize)
			{
				return new HidIOResult(
					HidIOResultType.InvalidBufferSize,
					chunkIndex,
					$"Buffer size {buffer.Length} smaller than required feature report size {_deviceInfo.FeatureReportSize}");
			}

			lock (_criticalSection)
			{
				try
				{
					var hEvent = CreateOverlappedEvent(out var overlapped);

					using (var @event = _eventWaitHandleFactory.Create(
						new EventWaitHandle(false, EventResetMode.AutoReset) { SafeWaitHandle = new SafeWaitHandle(hEvent, true) }))
					{
						var bResult = _kernel32.DeviceIoControl(
							_deviceHandle,
							HidD_GetFeature,
							Memory<byte>.Empty,
							buffer,
							out _, ref overlapped);

						var lastError = 0;
						if (!bResult)
						{
							lastError = _kernel32.GetLastWin32Error();
						}

						// Success requires one byte less than FeatureReportSize; for example, a
						// size of 65 requires exactly 64 bytes transferred.
						var expectedLength = _deviceInfo.FeatureReportSize - 1;
						var completionParams = new OverlappedCompletionParams
						{
							OperationReturnCode = bResult,
							OperationErrorCode = lastError,
							ChunkIndex = chunkIndex,
							IsWrite = false,
							ExpectedLength = expectedLength,
							MaxTimeout =_configuration.MaxTimeoutMs,
							NumTimeoutRetries = numTimeoutRetries
						};

						return WaitForOverlappedCompletion(completionParams, @event, ref overlapped, cancellationToken);
					}
				}
				catch (CreateEventException ex)
				{
					return new HidIOResult(HidIOResultType.OverlappedIOSignallingEventCreationFailed, message: ex.ToString(), win32ErrorCode: ex.Win32ErrorCode);
				}
			}
		}

		/// <summary>
		/// Issues the set-feature IOCTL with the caller's buffer as input and no output.
		/// </summary>
		private HidIOResult WriteFeatureReportHelper(Memory<byte> buffer, int chunkIndex, uint numTimeoutRetries, CancellationToken cancellationToken)
		{
			if (buffer.Length < _deviceInfo.FeatureReportSize)
			{
				return new HidIOResult(
					HidIOResultType.InvalidBufferSize,
					chunkIndex,
					$"Buffer size {buffer.Length} smaller than required feature report size {_deviceInfo.FeatureReportSize}");
			}

			lock (_criticalSection)
			{
				try
				{
					var hEvent = CreateOverlappedEvent(out var overlapped);

					using (var @event = _eventWaitHandleFactory.Create(
						new EventWaitHandle(false, EventResetMode.AutoReset) { SafeWaitHandle = new SafeWaitHandle(hEvent, true) }))
					{
						var bResult = _kernel32.DeviceIoControl(
							_deviceHandle,
							HidD_SetFeature,
							buffer,
							Memory<byte>.Empty,
							out _,
							ref overlapped);

						var lastError = 0;
						if (!bResult)
						{
							lastError = _kernel32.GetLastWin32Error();
						}

						// Uses the same one-less expected count as the feature read, e.g. 64 for a
						// FeatureReportSize of 65.
						var expectedLength = _deviceInfo.FeatureReportSize - 1;
						var completionParams = new OverlappedCompletionParams
						{
							OperationReturnCode = bResult,
							OperationErrorCode = lastError,
							ChunkIndex = chunkIndex,
							IsWrite = true,
							ExpectedLength = expectedLength,
							MaxTimeout = _configuration.MaxTimeoutMs,
							NumTimeoutRetries = numTimeoutRetries
						};

						return WaitForOverlappedCompletion(completionParams, @event, ref overlapped, cancellationToken);
					}
				}
				catch (CreateEventException ex)
				{
					return new HidIOResult(HidIOResultType.OverlappedIOSignallingEventCreationFailed, message: ex.ToString(), win32ErrorCode: ex.Win32ErrorCode);
				}
			}
		}

		/// <summary>
		/// Carries the immediate result of the issuing call and the wait limits into
		/// WaitForOverlappedCompletion and its helpers.
		/// </summary>
		internal record OverlappedCompletionParams
		{
			internal BOOL OperationReturnCode { get; set; }
			/// <summary>
			/// Zero when the issuing call succeeded; otherwise the Win32 error, where only
			/// ERROR_IO_PENDING leads to a wait.
			/// </summary>
			internal int OperationErrorCode { get; set; }
			internal int ChunkIndex { get; set; }
			internal bool IsWrite { get; set; }
			/// <summary>
			/// Compared exactly against the bytes reported by GetOverlappedResult.
			/// </summary>
			internal int ExpectedLength { get; set; }
			/// <summary>
			/// Milliseconds for the first wait; -1 waits without limit, and retries scale this
			/// value.
			/// </summary>
			internal int MaxTimeout { get; set; }
			/// <summary>
			/// Extra waits allowed after the first timeout; zero means one wait only.
			/// </summary>
			internal uint NumTimeoutRetries { get; set; }
		}

		/// <summary>
		/// Settles one overlapped operation: an error, timeout or cancellation from TryWaitForIO
		/// wins; otherwise the transfer is fetched and its byte count checked.
		/// </summary>
		private HidIOResult WaitForOverlappedCompletion(
			OverlappedCompletionParams completionParams,
			in IEventWaitHandle eventWaitHandle,
			ref NativeOverlapped overlapped,
			in CancellationToken cancellationToken)
		{
			// Check IO result

			var failType = completionParams.IsWrite
				? HidIOResultType.WriteFailed
				: HidIOResultType.ReadFailed;

			lock (_criticalSection)
			{
				// A null result means the operation finished, either at once or after its event
				// was signalled.
				var ioResult = TryWaitForIO(completionParams, eventWaitHandle, failType, cancellationToken);
				if (ioResult != null)
				{
					return ioResult; // An error occurred or a timeout occurred
				}

				// Complete I/O event and check bytes transferred, which should be the expected length
				if (!_kernel32.GetOverlappedResult(
					_deviceHandle,
					overlapped,
					out var bytesTransferred,
					false))
				{
					// GetOverlappedResult is called with no waiting, since completion is already
					// known; a failure here comes from the operation itself.
					var lastError = _kernel32.GetLastWin32Error();

					// A disconnected device is reported as DeviceClosing instead of a plain read
					// or write failure.
					if (lastError == Windows.Win32.Foundation.Common.ERROR_DEVICE_NOT_CONNECTED)
					{
						failType = HidIOResultType.DeviceClosing;
					}

					return new HidIOResult(failType, completionParams.ChunkIndex, "GetOverlappedResult failed", lastError);
				}

				// A short or long transfer fails even though the call succeeded, e.g. "Read
				// 32/64".
				if (bytesTransferred != completionParams.ExpectedLength)
				{
					return new HidIOResult(
						failType,
						completionParams.ChunkIndex,
						$"Not all bytes of report transferred.  {(completionParams.IsWrite ? "Wrote" : "Read")} {bytesTransferred}/{completionParams.ExpectedLength}");
				}

				return HidIOResult.NoError;
			}
		}

		/// <returns> Null if wait was successful, HidIOResult otherwise </returns>
		private HidIOResult? TryWaitForIO(
			OverlappedCompletionParams completionParams,
			in IEventWaitHandle eventWaitHandle,
			in HidIOResultType failType,
			in CancellationToken cancellationToken)
		{
			lock (_criticalSection)
			{
				// A call that completed at once skips the wait and returns null.
				if (!completionParams.OperationReturnCode)
				{
					// Return early on any error besides ERROR_IO_PENDING
					if (completionParams.OperationErrorCode != Windows.Win32.Foundation.Common.ERROR_IO_PENDING)
					{
						// Errors other than pending mean the operation never started, so there is
						// nothing to cancel.
						return new HidIOResult(
							failType,
							completionParams.ChunkIndex,
							"Error in I/O operation",
							completionParams.OperationErrorCode);
					}

					// I/O is pending, wait for it
					try
					{
						// A false result means the wait timed out, or failed to wait; the
						// still-pending operation is cancelled before reporting a timeout.
						if (!WaitForIo(completionParams, in eventWaitHandle, cancellationToken))
						{
							// Waits until the cancelled operation has really finished, since the
							// OVERLAPPED and buffer must not be left in use after this returns.
							CancelPendingIOAndWait(eventWaitHandle, cancellationToken);

							return new HidIOResult(
								completionParams.IsWrite ? HidIOResultType.WriteTimeout : HidIOResultType.ReadTimeout,
								completionParams.ChunkIndex);
						}
					}
					catch (Exception ex)
					{
						// IO is cancelled before deciding how to report, so a cancelled token
						// never leaves a pending operation behind.
						CancelPendingIOAndWait(eventWaitHandle, cancellationToken);
						if (ex is OperationCanceledException)
						{
							// Cancellation is rethrown so ProcessOneChunk reports Canceled; other
							// exceptions become failures with the exception text.
							throw;
						}

						return new HidIOResult(
							failType,
							completionParams.ChunkIndex,
							$"WaitForIo failed.  Exception: {ex}");
					}
				}

				return null; // I/O successfull
			}
		}

		/// <summary>
		/// Waits on the IO event and the token's wait handle together; index 0 means completion and
		/// index 1 means cancellation.
		/// </summary>
		private bool WaitForIo(OverlappedCompletionParams completionParams, in IEventWaitHandle eventWaitHandle, CancellationToken cancellationToken)
		{
			// Wait for the event to be signalled
			var waitStatus = _eventWaitHandleFactory.WaitAny(
				[eventWaitHandle.Handle, cancellationToken.WaitHandle],
				completionParams.MaxTimeout);

			switch (waitStatus)
			{
				// First wait handle notified, io completed
				case 0:
					// The event was signalled, so GetOverlappedResult can be called next.
					return true;

				// Second wait handle notified, cancel requested
				case 1:
					// The token is signalled, so this throws OperationCanceledException.
					cancellationToken.ThrowIfCancellationRequested();
					return false;

				// WAIT_TIMEOUT - io not completed, retry with growing timeouts
				case WaitHandle.WaitTimeout:
					// Retry timeouts grow by a tenth of MaxTimeout each time: with MaxTimeout 100
					// and 2 retries, the waits are 100, 110 and 120 ms, 330 in all. A MaxTimeout
					// of -1 never reaches this case.
					var numTimeoutRetriesCount = 1;

					while (numTimeoutRetriesCount <= completionParams.NumTimeoutRetries)
					{
						// Integer arithmetic, so for example MaxTimeout 5 with retry 1 gives 55 /
						// 10 = 5 ms.
						var timeoutMs = (10 + numTimeoutRetriesCount) * completionParams.MaxTimeout / 10;
						var retryWaitStatus = _eventWaitHandleFactory.WaitAny(
							[eventWaitHandle.Handle, cancellationToken.WaitHandle],
							timeoutMs);

						switch (retryWaitStatus)
						{
							// 258 == Overlapped event wait max time exceeded
							case WaitHandle.WaitTimeout:
								// Leaves only the switch; the loop then moves to the next, longer
								// retry.
								break;

							// First wait handle notified, io completed
							case 0:
								return true;

							// Second wait handle notified, cancel requested
							case 1:
								cancellationToken.ThrowIfCancellationRequested();
								return false;

							// Any other wait result ends the wait as not completed.
							default:
								return false;
						}

						numTimeoutRetriesCount += 1;
					}

					// All retries timed out, so the caller cancels the IO and reports a timeout.
					return false;

				// Failure to wait
				default:
					return false;
			}
		}

		/// <summary>
		/// Creates the event an overlapped call signals on completion and returns a fresh
		/// OVERLAPPED already pointing at it.
		/// </summary>
		private HANDLE CreateOverlappedEvent(out NativeOverlapped overlapped)
		{
			lock (_criticalSection)
			{
				var hEvent = _kernel32.CreateEvent(false, false, default);

				// The out parameter is assigned before the check because it must be set on every
				// path, including the throw.
				overlapped = new NativeOverlapped() { EventHandle = (nint)hEvent };

				if (hEvent == HANDLE.INVALID_HANDLE_VALUE)
				{
					var lastError = _kernel32.GetLastWin32Error();
					// The helpers catch this and report OverlappedIOSignallingEventCreationFailed
					// with the Win32 error.
					throw new CreateEventException("CreateEvent failed", lastError);
				}

				return hEvent;
			}
		}

		// Waits until at least ThrottleMs have passed since the last command
		private void ThrottleWait(CancellationToken cancellationToken)
		{
			lock (_criticalSection)
			{
				// A zero timestamp means no command has run yet, so the first command only records
				// the time and does not wait.
				if (_lastCommandTimestamp == 0)
				{
					_lastCommandTimestamp = _timeUtils.GetTimestamp();
					return;
				}

				var now = _timeUtils.GetTimestamp();
				var elapsedTimeMs = _timeUtils.GetElapsedTime(_lastCommandTimestamp, now).TotalMilliseconds;

				// The negated comparison also returns at once when ThrottleMs is 0 or the throttle
				// interval has already passed.
				if (!(elapsedTimeMs < _configuration.ThrottleMs))
				{
					return;
				}

				// Elapsed time is truncated, so the wait can be up to 1 ms longer: ThrottleMs 10
				// with 3.7 ms elapsed waits 7 ms.
				var waitTimeMs = _configuration.ThrottleMs - (int)elapsedTimeMs;
				// Chunk index -1 marks a wait not tied to a chunk; the Sleep result is discarded,
				// so an interrupted long wait just ends early.
				Sleep(waitTimeMs, -1, cancellationToken);
			}
		}

		// Opens a new device handle only if none is open, otherwise keeps the existing one
		private HidIOResult OpenDeviceHandle()
		{
			lock (_criticalSection)
			{
				// An open, valid handle is reused, so the access bits below only apply when the
				// handle is opened.
				if (!_deviceHandle.IsInvalid && !_deviceHandle.IsClosed)
				{
					return HidIOResult.NoError;
				}

				// The access mask is built from the configured flags; with neither flag the device
				// opens with no read or write access.
				var access = 0u;

				if (_configuration.FileAccess.HasFlag(DeviceConfigurationFileAccess.Read))
				{
					access |= 0x80000000u; // GENERIC_READ
				}
				if (_configuration.FileAccess.HasFlag(DeviceConfigurationFileAccess.Write))
				{
					access |= 0x40000000u; // GENERIC_WRITE
				}

				// FILE_FLAG_OVERLAPPED is required for the event-based completion used by every
				// helper; read and write sharing lets other handles stay open on the same device.
				var deviceHandle = _kernel32.CreateFile(
					_deviceInfo.DevicePath, access,
					FILE_SHARE_MODE.FILE_SHARE_READ | FILE_SHARE_MODE.FILE_SHARE_WRITE, null,
					FILE_CREATION_DISPOSITION.OPEN_EXISTING,
					FILE_FLAGS_AND_ATTRIBUTES.FILE_FLAG_OVERLAPPED, null);

				// The property pattern rejects both a null result and an invalid handle.
				if (deviceHandle is not { IsInvalid: false })
				{
					var lastError = _kernel32.GetLastWin32Error();
					return new HidIOResult(HidIOResultType.OpenDeviceHandleFailed,
						message: "Unable to open file handle to device", win32ErrorCode: lastError);
				}

				// The old handle is invalid or closed at this point, so replacing it drops nothing
				// still in use.
				_deviceHandle = deviceHandle;

				return HidIOResult.NoError;
			}
		}

		/// <summary>
		/// Cancels every pending operation on the handle from any thread, then closes the handle.
		/// </summary>
		private void CloseDeviceHandle()
		{
			// An invalid handle, or one already closed (for example by an access change), is skipped.
			if (_deviceHandle.IsInvalid || _deviceHandle.IsClosed)
			{
				return;
			}

			// Aborts all pending IO requests on the device handle before closing it
            _kernel32.CancelIoEx(_deviceHandle);

            // Disposal waits for _criticalSection, so it cannot happen while a helper holding the
            // lock is using the handle.
            lock (_criticalSection)
			{
				_deviceHandle.Dispose();
			}
		}

        // Cancels the pending IO on the current device handle and waits until the cancellation completes
        private void CancelPendingIOAndWait(IEventWaitHandle eventWaitHandle, CancellationToken cancellationToken)
        {
	        // Uses the current handle; nothing is cancelled when it is invalid.
	        if (_deviceHandle.IsInvalid)
	        {
		        return;
	        }

	        // Cancel initial IO
	        if (!_kernel32.CancelIo(_deviceHandle))
	        {
		        // If CancelIo fails, no completion is waited for.
		        return;
	        }

	        // Only the event: the token may be what cancelled the IO, and the request stays pending
	        // until the driver signals its completion.
	        var waitHandles = new SafeHandle[]
	        {
		        eventWaitHandle.Handle.SafeWaitHandle
	        };

	        // Wait for the event to be signalled without timeout
	        _kernel32.WaitForMultipleObjects(
			        waitHandles,
			        false,
			        uint.MaxValue);
        }

        /// <summary>
        /// A per-chunk retry count overrides the configured default; an explicit 0 means no
        /// retries.
        /// </summary>
        private uint GetNumTimeoutRetries(DeviceChunk chunk)
		{
			return chunk.NumTimeoutRetries ?? _configuration.DefaultTimeoutRetries;
		}
    }
}
