/*
 * Disposable wrapper exposing an EventWaitHandle and its timed wait, set and reset operations.
 */
using System;
using System.Threading;

namespace SteelSeries.GG.DeviceIO.InternalInterfaces;

internal interface IEventWaitHandle : IDisposable
{
    EventWaitHandle Handle { get; }
    bool WaitOne(int millisecondsTimeout);
    void Set();
    void Reset();
}
