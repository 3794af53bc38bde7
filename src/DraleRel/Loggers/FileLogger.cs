using Microsoft.Extensions.Logging;

namespace DraleRel.Loggers;

/// <summary>
/// The ILogger that repositories, services and tickets take: entries go to Logger's daily files,
/// errors with an exception to the exception log.
/// </summary>
public class FileLogger<T> : ILogger<T>
{
    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        var type = exception != null ? FileLogType.Exception : FileLogType.General;
        var message = $"{typeof(T).Name}: {formatter(state, exception)}";
        switch (type)
        {
            case FileLogType.Exception:
                Logger.ExceptionLogger(message, exception!);
                break;
            default:
                Logger.GeneralLogger(message);
                break;
        }
    }
}
