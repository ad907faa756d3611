/*
 * Starts a service with command-line arguments, returning a string, and stops it.
 */
namespace MidaLin
{
	public interface IUpdateServiceHelper
	{
		string StartService(string[] args);
		void StopService();
	}
}
