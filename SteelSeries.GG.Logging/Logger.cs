/*
 * Adapts the services' ILogger onto a Serilog logger. Each method forwards its template, arguments
 * and any exception unchanged to the matching Serilog call. Create builds a logger that writes
 * Debug and above to the console and to a file that rolls over daily, with Serilog putting the
 * date into the name before .log. Disposing disposes the inner logger only when it is disposable.
 */
using Serilog;

namespace SteelSeries.GG.Logging;

/// <summary>
/// <see cref="ILogger"/> over a Serilog logger.
/// </summary>
public sealed class Logger(Serilog.ILogger inner) : ILogger, IDisposable
{
	/// <summary>
	/// A logger that writes to the console and to a daily file in <paramref name="logsPath"/>.
	/// </summary>
	public static Logger Create(string logsPath)
		=> new(new LoggerConfiguration()
			.MinimumLevel.Debug()
			.WriteTo.Console()
			.WriteTo.File(Path.Combine(logsPath, "gg-.log"), rollingInterval: RollingInterval.Day)
			.CreateLogger());

	public void Debug(string messageTemplate, params object?[] args) => inner.Debug(messageTemplate, args);
	public void Debug(Exception exception, string messageTemplate, params object?[] args) => inner.Debug(exception, messageTemplate, args);
	public void Information(string messageTemplate, params object?[] args) => inner.Information(messageTemplate, args);
	public void Warning(string messageTemplate, params object?[] args) => inner.Warning(messageTemplate, args);
	public void Warning(Exception exception, string messageTemplate, params object?[] args) => inner.Warning(exception, messageTemplate, args);
	public void Error(string messageTemplate, params object?[] args) => inner.Error(messageTemplate, args);
	public void Error(Exception exception, string messageTemplate, params object?[] args) => inner.Error(exception, messageTemplate, args);

	/// <summary>
	/// Serilog.ILogger itself is not IDisposable. Loggers such as the one Create builds are
	/// disposable and get disposed here, while any other inner logger is left as it is.
	/// </summary>
	public void Dispose() => (inner as IDisposable)?.Dispose();
}
