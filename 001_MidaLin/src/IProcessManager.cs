/*
 * Starts an executable at a path with an argument string, returning its Process.
 */
using System.Diagnostics;

namespace MidaLin
{
	public interface IProcessManager
	{
		Process Start(string startupPath, string arguments);
	}
}
