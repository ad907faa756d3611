/*
 * Starts a process from a startup path and arguments, returning the Process.
 */
using System.Diagnostics;

namespace MidaLin
{
	public interface IProcessUtility
	{
		Process Start(string startupPath, string args);
	}
}
