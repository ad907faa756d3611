/*
 * Wraps existing EventWaitHandles as IEventWaitHandle and passes WaitAny straight to
 * WaitHandle.WaitAny.
 */
using SteelSeries.GG.DeviceIO.InternalInterfaces;

namespace SteelSeries.GG.DeviceIO
{
	internal class EventWaitHandleFactory : IEventWaitHandleFactory
	{
		public EventWaitHandleFactory()
		{
		}

		public IEventWaitHandle Create(EventWaitHandle handle)
		{
			return new EventWaitHandleWrapper(handle);
		}

		public int WaitAny(WaitHandle[] waitHandles, int millisecondsTimeout)
		{
			// Returns the index of a signaled handle, or WaitHandle.WaitTimeout if none is
			// signaled in time.
			return WaitHandle.WaitAny(waitHandles, millisecondsTimeout);
		}
	}
}
