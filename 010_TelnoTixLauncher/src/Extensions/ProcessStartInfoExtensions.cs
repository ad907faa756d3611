/*
 * Sets one environment variable for a process about to start, overwriting any inherited value of
 * the same name.
 */
namespace TelnoTix.Launcher.Extensions
{
    public static class ProcessStartInfoExtensions
    {
        public static void AddEnvironmentVariable(this System.Diagnostics.ProcessStartInfo @this,
            string variableName,
            string value)
        {
            @this.EnvironmentVariables[variableName] = value;
        }
    }
}
