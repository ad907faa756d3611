/*
 * Starts an executable with no window and no shell, from the application's base directory. It
 * returns the Process object that Process.Start produces.
 */
using System.Diagnostics;

namespace MidaLin
{
	public class ProcessManager : IProcessManager
	{
		public Process Start(string startupPath, string arguments)
		{
			var startInfo = new ProcessStartInfo
			{
				CreateNoWindow = true,
				UseShellExecute = false,
				RedirectStandardInput = false,
				FileName = startupPath,
				WorkingDirectory = System.AppContext.BaseDirectory,
				Arguments = arguments
			};

			return Process.Start(startInfo);
		}
	}
}
