/*
 * Passes WaitOne, Set, Reset and Dispose straight through to the wrapped EventWaitHandle.
 */
using SteelSeries.GG.DeviceIO.InternalInterfaces;

namespace SteelSeries.GG.DeviceIO
{
	internal sealed class EventWaitHandleWrapper : IEventWaitHandle
	{
		internal EventWaitHandleWrapper(EventWaitHandle handle)
		{
			Handle = handle;
		}

		public EventWaitHandle Handle { get; }

		public bool WaitOne(int millisecondsTimeout)
		{
			return Handle.WaitOne(millisecondsTimeout);
		}

		public void Set()
		{
			Handle.Set();
		}

		public void Reset()
		{
			Handle.Reset();
		}

		/// <summary>
		/// Disposes the wrapped handle itself, so the wrapper owns it and the handle must not be
		/// used afterwards.
		/// </summary>
		public void Dispose()
		{
			Handle.Dispose();
		}
	}
}
