// Stand-in for the Unity engine, written from this tree's callers: Debug and the engine's logger,
// whose handler the game may replace (LogStamp does). The first handler writes to standard error.
using System;
using System.Text;

namespace UnityEngine
{
    /// <summary>The kind of a log line.</summary>
    public enum LogType
    {
        /// <summary>An error.</summary>
        Error = 0,
        /// <summary>A failed assertion.</summary>
        Assert = 1,
        /// <summary>A warning.</summary>
        Warning = 2,
        /// <summary>A plain line.</summary>
        Log = 3,
        /// <summary>An exception.</summary>
        Exception = 4,
    }

    /// <summary>Writes log lines.</summary>
    public interface ILogHandler
    {
        /// <summary>Writes a formatted line.</summary>
        void LogFormat(LogType logType, Object context, string format, params object[] args);

        /// <summary>Writes an exception.</summary>
        void LogException(Exception exception, Object context);
    }

    /// <summary>A logger that passes lines to its handler.</summary>
    public interface ILogger : ILogHandler
    {
        /// <summary>The handler lines go to.</summary>
        ILogHandler logHandler { get; set; }
    }

    /// <summary>The engine's logger.</summary>
    public class Logger : ILogger
    {
        /// <summary>A logger writing to the handler.</summary>
        public Logger(ILogHandler logHandler)
        {
            this.logHandler = logHandler;
        }

        /// <inheritdoc/>
        public ILogHandler logHandler { get; set; }

        /// <inheritdoc/>
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
            => logHandler?.LogFormat(logType, context, format, args);

        /// <inheritdoc/>
        public void LogException(Exception exception, Object context) => logHandler?.LogException(exception, context);
    }

    /// <summary>
    /// Writes lines to standard error, as a player's log does, each followed by the stack trace
    /// Application.SetStackTraceLogType asks for its kind: the game's frames only, or every frame.
    /// </summary>
    internal sealed class StandardErrorLogHandler : ILogHandler
    {
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            string line = args == null || args.Length == 0 ? format : string.Format(format, args);
            StackTraceLogType trace = Application.GetStackTraceLogType(logType);
            if (trace != StackTraceLogType.None)
            {
                var frames = new StringBuilder();
                foreach (string frame in Environment.StackTrace.Split('\n'))
                {
                    string at = frame.Trim();
                    if (!at.StartsWith("at ", StringComparison.Ordinal)) continue;
                    bool engine = at.StartsWith("at UnityEngine.", StringComparison.Ordinal) || at.StartsWith("at System.", StringComparison.Ordinal)
                        || at.StartsWith("at InvokeStub_", StringComparison.Ordinal);
                    if (trace == StackTraceLogType.Full || !engine) frames.Append('\n').Append(at.Substring(3));
                }
                line += frames.ToString();
            }
            Console.Error.WriteLine(line);
        }

        public void LogException(Exception exception, Object context) => Console.Error.WriteLine(exception);
    }

    /// <summary>Logging.</summary>
    public static class Debug
    {
        /// <summary>The engine's logger; its handler may be replaced.</summary>
        public static ILogger unityLogger { get; } = new Logger(new StandardErrorLogHandler());

        private static void Write(LogType type, object message, Object context)
            => unityLogger.LogFormat(type, context, "{0}", message == null ? "Null" : message.ToString());

        /// <summary>Logs a line.</summary>
        public static void Log(object message) => Write(LogType.Log, message, null);

        /// <summary>Logs a warning.</summary>
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);

        /// <summary>Logs an error.</summary>
        public static void LogError(object message) => Write(LogType.Error, message, null);

        /// <summary>Logs an exception.</summary>
        public static void LogException(Exception exception) => unityLogger.LogException(exception, null);

        /// <summary>Logs an exception about an object.</summary>
        public static void LogException(Exception exception, Object context) => unityLogger.LogException(exception, context);
    }
}
