/*
 * Null-checked process helpers that hand a process to ProcessUtility, either to test whether it is
 * running or to bring it to the foreground. A null process throws ArgumentNullException.
 */
using System;
using TelnoTix.Launcher.Utilities;

namespace TelnoTix.Launcher.Extensions;

public static class ProcessExtensions
{
    public static bool IsRunning(this System.Diagnostics.Process @this)
    {
        if (@this is null)
        {
            throw new ArgumentNullException(nameof(@this));
        }

        return ProcessUtility.IsProcessRunning(@this);
    }

    public static void BringToForeground(this System.Diagnostics.Process @this)
    {
        if (@this is null)
        {
            throw new ArgumentNullException(nameof(@this));
        }

        ProcessUtility.BringToForeground(@this);
    }
}
