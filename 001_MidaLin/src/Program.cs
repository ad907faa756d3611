/*
 * Entry point that hands one service instance to the service control manager.
 */
using System.ServiceProcess;

namespace MidaLin
{
	static class Program
	{
		static void Main()
		{
			ServiceBase.Run(new ServiceBase[] { new MidaLin() });
		}
	}
}
