namespace SteelSeries.GG.Logging;

/// <summary>
/// The services' logger: message templates as Serilog reads them, with or without an exception.
/// </summary>
public interface ILogger
{
	void Debug(string messageTemplate, params object?[] args);
	void Debug(Exception exception, string messageTemplate, params object?[] args);
	void Information(string messageTemplate, params object?[] args);
	void Warning(string messageTemplate, params object?[] args);
	void Warning(Exception exception, string messageTemplate, params object?[] args);
	void Error(string messageTemplate, params object?[] args);
	void Error(Exception exception, string messageTemplate, params object?[] args);
}
