using System;
using System.IO;
using Serilog;

namespace MidaLin.Log
{
	/// <summary>
	/// The service's log over Serilog: logs/MidaLin.log beside the service, each line tagged with
	/// the app version and engine GUID. Until ConfigureLogger runs, Instance writes nowhere.
	/// </summary>
	public class Logger
	{
		private readonly Serilog.Core.Logger _logger;

		private Logger(Serilog.Core.Logger logger)
		{
			_logger = logger;
		}

		public static Logger Instance { get; private set; } = new Logger(new LoggerConfiguration().CreateLogger());

		/// <summary>
		/// Dev mode lowers the level to debug.
		/// </summary>
		public static void ConfigureLogger(bool devMode, string appVersion, string engineGuid)
		{
			var configuration = new LoggerConfiguration()
				.Enrich.WithProperty("AppVersion", appVersion)
				.Enrich.WithProperty("EngineGUID", engineGuid)
				.WriteTo.File(Path.Combine(AppContext.BaseDirectory, "logs", "MidaLin.log"),
					outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] {AppVersion:l} {EngineGUID:l} {Message:l}{NewLine}{Exception}");
			if (devMode)
				configuration.MinimumLevel.Debug();
			Instance = new Logger(configuration.CreateLogger());
		}

		public void Information(string message) => _logger.Information("{Text:l}", message);

		public void Error(string message) => _logger.Error("{Text:l}", message);

		public void Error(Exception exception, string message) => _logger.Error(exception, "{Text:l}", message);

		public void CloseAndFlush() => _logger.Dispose();
	}
}
