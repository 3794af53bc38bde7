/*
 * Writes log text to daily files through a producer-consumer queue. GeneralLogger and
 * ExceptionLogger only enqueue a file path and the text, and a single long-running consumer
 * started by Start appends them to disk. File names carry the day of each log call, so every day
 * gets its own general file and exception file. DeleteOlderLogs removes files that have not been
 * accessed for three months.
 */
using System.Collections.Concurrent;

namespace DraleRel;

public static class Logger
{
    private static string Path { get; set; } = GlobalVariables.FileDirectory + "/Logs/";
    private static DateTime EventTime { get; set; } = DateTime.Now;
    private static CancellationTokenSource? _source;
    private static Task _task;

    /// <summary>
    /// Thread-safe queue shared by all callers and the single consumer; messages added before Start
    /// wait here until the consumer runs.
    /// </summary>
    private static BlockingCollection<LogMessage> _logMessages = new BlockingCollection<LogMessage>();

    public static void GeneralLogger(string message)
    {
        Directory.CreateDirectory(Path);
        // The file name uses the time of this log call.
        EventTime = DateTime.Now;
        // The day-month-year prefix puts each day's entries into their own file.
        var path = Path + $"{EventTime.ToString("dd-MM-yyyy")} GeneralLog.txt";
        _logMessages.Add(new LogMessage(path, $"{EventTime} \n {message}\n"));
    }

    public static void ExceptionLogger(string message, Exception ex)
    {
        Directory.CreateDirectory(Path);
        EventTime = DateTime.Now;
        var path = Path + $"{EventTime.ToString("dd-MM-yyyy")} ExceptionsLog.txt";
        _logMessages.Add(new LogMessage(path, $"{EventTime} \nERROR: {message}\n {ex}\n"));
    }

    public static void DeleteOlderLogs()
    {
        try
        {
            Directory.CreateDirectory(Path);
            var files = Directory.GetFiles(Path);
            int count = 0;
            foreach (var file in files)
            {
                var info = new FileInfo(file);
                // Age is measured by last access time, not by creation or write time.
                if (info.LastAccessTime < DateTime.Now.AddMonths(-3)) //Change AddMonths number to adjust the history of logs mantained
                {
                    info.Delete();
                    count += 1;
                }
            }

            // The count goes through the queue like any other entry, so it is written once the
            // consumer runs.
            GeneralLogger($"Slettet: {count} eldre logger");
        }
        catch (Exception ex)
        {
            ExceptionLogger("Failed to delete older log entries", ex);
            throw;
        }
    }

    public static void Start()
    {
        _source = new CancellationTokenSource();
        // LongRunning gives the consumer a dedicated thread, and Unwrap makes _task stand for the
        // async consumer rather than the task that started it.
        _task = Task.Factory.StartNew(ExecuteMessageConsumerAsync,
            _source.Token,
            TaskCreationOptions.LongRunning,
            TaskScheduler.Default).Unwrap();
    }

    public static void Stop()
    {
        // Requires Start to have run first. Cancelling also ends the wait of the consuming
        // enumerable, so the consumer task ends.
        _source.Cancel();
    }

    public static async Task ExecuteMessageConsumerAsync()
    {
        while (!_source.IsCancellationRequested)
        {
            try
            {
                // Blocks until a message arrives. Cancellation throws, the catch below absorbs it
                // and the outer loop then ends. A failed write ends this pass, and after the
                // delays consuming resumes.
                foreach (var message in _logMessages.GetConsumingEnumerable(_source.Token))
                {
                    File.AppendAllText(message.Path, message.Message);
                }
            }
            catch (Exception e)
            {
                await Task.Delay(100);
            }

            await Task.Delay(1000);
        }
    }
}

public class LogMessage
{
    public LogMessage(string path, string message)
    {
        Path = path;
        Message = message;
    }

    public string Path { get; set; }
    public string Message { get; set; }
}
