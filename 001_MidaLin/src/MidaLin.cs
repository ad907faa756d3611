/*
 * Windows service whose start hands the arguments to the update-service helper and then ends the
 * service. An empty result stops it with exit code 0; any message sets -1 and throws.
 */
using System;
using System.ServiceProcess;

namespace MidaLin
{
	public partial class MidaLin : ServiceBase
	{
		private readonly IUpdateServiceHelper serviceHelper;

		public MidaLin()
		{
			InitializeComponent();
			serviceHelper = new UpdateServiceHelper();
		}

		protected override void OnStart(string[] args)
		{
			var result = serviceHelper.StartService(args);
			ExitService(result);
		}

		protected override void OnStop()
		{
			serviceHelper.StopService();
		}

		private void ExitService(string errorMessage)
		{
			if (errorMessage != "")
			{
				ExitCode = -1;
				throw new SystemException(errorMessage);
			}
			ExitCode = 0;
			Stop();
		}
	}
}
