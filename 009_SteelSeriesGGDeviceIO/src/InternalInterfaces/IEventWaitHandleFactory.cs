/*
 * Wraps event handles as IEventWaitHandle and waits on any of several with a timeout.
 */
using System.Threading;

namespace SteelSeries.GG.DeviceIO.InternalInterfaces;

internal interface IEventWaitHandleFactory
{
    IEventWaitHandle Create(EventWaitHandle handle);
    int WaitAny(WaitHandle[] waitHandles, int millisecondsTimeout);
}
