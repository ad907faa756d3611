/*
 * Wraps Stopwatch timestamps and two cancellable waits behind ITimeUtils. Sleep blocks on the
 * cancellation token's wait handle for the timeout. HighResolutionWait arms a high-resolution
 * waitable timer and waits on it together with that same handle. In both, cancellation throws
 * OperationCanceledException, while a timeout that simply expires returns normally.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices.Marshalling;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using SteelSeries.GG.DeviceIO.InternalInterfaces;
using SteelSeries.GG.DeviceIO.WindowsAPI.InternalInterfaces;
using Windows.Win32;
using Windows.Win32.Foundation;

namespace SteelSeries.GG.DeviceIO
{
    // used to provide consistent timing interface across different platforms
    internal sealed class TimeUtils : ITimeUtils
    {
        /// <summary>
        /// Creation flag passed to CreateWaitableTimerEx to request a high-resolution timer.
        /// </summary>
        private const uint CreateWaitableTimerHighResolution = 0x00000002; // CREATE_WAITABLE_TIMER_HIGH_RESOLUTION
        /// <summary>
        /// SYNCHRONIZE allows waiting on the timer and TIMER_MODIFY_STATE allows arming it. Both
        /// are needed by HighResolutionWait.
        /// </summary>
        private const uint TimerDesiredAccess = IKernel32.SYNCHRONIZE | IKernel32.TIMER_MODIFY_STATE;

        private readonly IKernel32 _kernel32;

        public TimeUtils(IKernel32 kernel32)
        {
            _kernel32 = kernel32;
        }

        public TimeSpan GetElapsedTime(long startingTimestamp, long endingTimestamp)
        {
            return Stopwatch.GetElapsedTime(startingTimestamp, endingTimestamp);
        }

        public long GetTimestamp()
        {
            return Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// WaitOne returns true only when the token's handle is signaled, so cancellation throws
        /// here. A plain timeout returns false and the method returns normally.
        /// </summary>
        public void Sleep(int millisecondsTimeout, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.WaitHandle.WaitOne(millisecondsTimeout))
            {
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        public void HighResolutionWait(int millisecondsTimeout, CancellationToken cancellationToken = default)
        {
            // using CREATE_WAITABLE_TIMER_HIGH_RESOLUTION, since we can't go any lower than 1ms regardless

            using var timeoutTimer = _kernel32.CreateWaitableTimerEx(null, CreateWaitableTimerHighResolution, TimerDesiredAccess);
            if (timeoutTimer.IsInvalid)
            {
                var lastError = _kernel32.GetLastWin32Error();
                throw new InvalidOperationException($"Unable to create valid high-resolution timer, error code: {lastError}");
            }

            // negative value is relative time, same unit as milliseconds, just 10,000 times more precise
            var relativeDueTime = -10000L * millisecondsTimeout;
            // The 64-bit value is split into FILETIME halves. For -50,000, the low part is -50,000
            // as an int and the high part is -1 from sign extension.
            var dueTime = new System.Runtime.InteropServices.ComTypes.FILETIME
            {
                dwLowDateTime = (int)relativeDueTime,
                dwHighDateTime = (int)(relativeDueTime >> 32),
            };

            var setResult = _kernel32.SetWaitableTimer(timeoutTimer, in dueTime, 0, false);
            if (!setResult)
            {
                var lastError = _kernel32.GetLastWin32Error();
                throw new InvalidOperationException($"Unable to set high-resolution timer, error code: {lastError}");
            }

            // timeoutTimer: event returned when timer has expired
            // cancellationToken.WaitHandle: event returned when user requests cancellation
            var waitResult = _kernel32.WaitForMultipleObjects(new System.Runtime.InteropServices.SafeHandle[] { timeoutTimer, cancellationToken.WaitHandle.GetSafeWaitHandle() }, false, unchecked((uint)-1));

            // With waitAll false and an infinite timeout, the wait ends when either handle
            // signals. Index 1 is the cancellation handle, index 0 is the timer, and the timer
            // handle is disposed by the using declaration on exit.
            if (waitResult == WAIT_EVENT.WAIT_OBJECT_0 + 1)
            {
                cancellationToken.ThrowIfCancellationRequested();
            }

            // Any result other than the timer firing, such as a failed wait, is turned into an
            // InvalidOperationException with the last Win32 error.
            if (waitResult != WAIT_EVENT.WAIT_OBJECT_0)
            {
                var lastError = _kernel32.GetLastWin32Error();
                throw new InvalidOperationException($"Wait for high-resolution timer failed, wait event returned: {waitResult}, error code: {lastError}");
            }
        }
    }
}
