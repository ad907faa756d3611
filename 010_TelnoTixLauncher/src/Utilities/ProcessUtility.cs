/*
 * Finds running processes by name and brings a process's main window to the front through the
 * Win32 SetForegroundWindow call. Name lookups go through TryGetRunningProcessByName, which keeps
 * only the first instance that has a main window; the running checks and the by-name foreground
 * helper build on it. Lookup and focus failures are logged as warnings and surface as false or are
 * ignored; they are never thrown.
 */
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Ardalis.GuardClauses;
using Serilog;

namespace TelnoTix.Launcher.Utilities
{
    public static class ProcessUtility
    {
        private static readonly ILogger _logger = Log.ForContext(typeof(ProcessUtility));

        public static bool IsProcessRunning(Process process)
        {
            Guard.Against.Null(process, nameof(process));
            
            // Matches by name only, so this is true when any same-named instance with a main
            // window is running, not necessarily this one.
            return IsProcessRunningByName(process.ProcessName);
        }

        /// <summary>
        /// This method is just a fuzzy check to see if a process with the given name is running.
        /// If you need to find a specific instance of a process or interact with a running process,
        /// use <see cref="TryGetRunningProcessByName"/> to get the process itself matching the name.
        /// </summary>
        public static bool IsProcessRunningByName(string processName)
        {
            Guard.Against.NullOrEmpty(processName, nameof(processName));
            
            var isRunning = TryGetRunningProcessByName(processName, out var process);
            process?.Dispose();
            return isRunning;
        }

        public static bool TryGetRunningProcessByName(string processName, out Process process)
        {
            Guard.Against.NullOrEmpty(processName, nameof(processName));
            
            try
            {
                var processes = Process.GetProcessesByName(processName);
                process = processes
                    .FirstOrDefault(x => x.MainWindowHandle != System.IntPtr.Zero);
                foreach (var other in processes)
                {
                    if (other != process)
                    {
                        // Each Process that is not returned is disposed here; the returned one is
                        // left for the caller to dispose.
                        other.Dispose();
                    }
                }

                return process != null;
            }
            catch (System.Exception e)
            {
                _logger.Warning(e, "Failed to get running process by name: {ProcessName}", processName);
                process = null;
                return false;
            }
        }

        public static void BringToForeground(Process process)
        {
            Guard.Against.Null(process, nameof(process));

            try
            {
                // Waits until the target's message loop is idle so its window can take focus; any
                // exception here is logged and swallowed.
                process.WaitForInputIdle();
                SetForegroundWindow(process.MainWindowHandle);
            }
            catch (System.Exception e)
            {
                _logger.Warning(e, "Failed to bring process to foreground: {ProcessName}", process.ProcessName);
            }
        }

        public static void BringProcessToForegroundByName(string processName)
        {
            Guard.Against.NullOrEmpty(processName, nameof(processName));

            if (TryGetRunningProcessByName(processName, out Process process))
            {
                BringToForeground(process);
            }
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(System.IntPtr hWnd);
    }
}
