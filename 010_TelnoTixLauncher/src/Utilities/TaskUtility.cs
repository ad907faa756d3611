/*
 * Pads an operation so that it lasts at least a minimum time, measured from its start.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TelnoTix.Launcher.Utilities
{
    public static class TaskUtility
    {
        public static async Task DelayAtLeast(
            DateTimeOffset startTime,
            TimeSpan minimumDelay,
            CancellationToken cancellationToken = default)
        {
            var timeSpentExecutingTask = DateTimeOffset.UtcNow - startTime;
            // Example: an operation that started 300 ms ago with a 1 s minimum waits 700 ms; one
            // already past the minimum returns at once.
            var additionalWaitTime = minimumDelay - timeSpentExecutingTask;
            if (additionalWaitTime > TimeSpan.Zero)
            {
                await Task.Delay(additionalWaitTime, cancellationToken);
            }
        }
    }
}
