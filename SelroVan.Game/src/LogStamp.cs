using System;
using System.Globalization;
using UnityEngine;

namespace SelroVan.Game
{
	/// <summary>
	/// Puts an ISO 8601 UTC timestamp, a level and a category at the front of
	/// every line logged through the engine's logger, and passes the game's
	/// own lines on to <see cref="EventLog"/>.
	/// </summary>
	public static class LogStamp
	{
		public const string TimeFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";
		public const string ForeignCategory = "unity";

		public static bool Installed { get; private set; }

		/// <summary>
		/// Installs the stamping logger if it is not already there; safe to
		/// run more than once, so a line is never stamped twice.
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		public static void Install()
		{
			// Checking the handler type too catches a stamped handler installed some other way, so
			// lines are never wrapped twice.
			if (Installed || Debug.unityLogger.logHandler is Stamped)
				return;
			// Plain lines and warnings carry no stack trace; failures keep the script frames.
			Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
			Application.SetStackTraceLogType(LogType.Warning, StackTraceLogType.None);
			Application.SetStackTraceLogType(LogType.Assert, StackTraceLogType.ScriptOnly);
			Application.SetStackTraceLogType(LogType.Error, StackTraceLogType.ScriptOnly);
			Application.SetStackTraceLogType(LogType.Exception, StackTraceLogType.ScriptOnly);
			// The previous handler is kept inside the wrapper and still does the writing; this
			// only rewrites the text.
			Debug.unityLogger.logHandler = Wrap(Debug.unityLogger.logHandler);
			Installed = true;
		}

		public static ILogHandler Wrap(ILogHandler inner)
		{
			return new Stamped(inner);
		}

		public static string LevelOf(LogType type)
		{
			switch (type)
			{
				case LogType.Warning: return "WARN";
				case LogType.Error:
				case LogType.Assert:
				case LogType.Exception: return "ERROR";
				default: return "INFO";
			}
		}

		/// <summary>
		/// The line a stamped call writes: time, level, category and text.
		/// </summary>
		public static string Compose(DateTime utc, string level, string message)
		{
			Split(message, out var category, out var text);
			// The -5 pads level and category to five columns, e.g. "INFO  unity hello"; longer
			// categories push the text right.
			return $"{utc.ToString(TimeFormat, CultureInfo.InvariantCulture)} {level,-5} {category,-5} {text}";
		}

		/// <summary>
		/// Pulls the category out of a line: the bracketed one the game puts
		/// in front of its own lines (<c>[SelroVan][web] ...</c>), a bare
		/// <c>[SelroVan] </c> prefix, or the engine's category for a line with
		/// neither.
		/// </summary>
		public static void Split(string message, out string category, out string text)
		{
			category = ForeignCategory;
			text = message ?? "";
			const string BracketOpen = "[SelroVan][";
			if (text.StartsWith(BracketOpen, StringComparison.Ordinal))
			{
				var close = text.IndexOf(']', BracketOpen.Length);
				// "[SelroVan][]" has close equal to the prefix length, so an empty category is rejected
				// and the whole line stays text under the engine category.
				if (close > BracketOpen.Length)
				{
					category = text.Substring(BracketOpen.Length, close - BracketOpen.Length);
					text = text.Substring(close + 1).TrimStart();
				}
				// Returns even when no closing bracket is found, so such a line keeps the engine
				// category and its full text.
				return;
			}
			const string BareOpen = "[SelroVan] ";
			if (text.StartsWith(BareOpen, StringComparison.Ordinal))
			{
				// A bare prefix names no category of its own, but the line is
				// still the game's.
				category = "selrovan";
				text = text.Substring(BareOpen.Length);
			}
		}

		/// <summary>
		/// Whether a category is one of the game's own: everything the game
		/// logs, but not the engine's own lines.
		/// </summary>
		public static bool IsOurs(string category)
		{
			return !string.IsNullOrEmpty(category) &&
				!string.Equals(category, ForeignCategory, StringComparison.Ordinal);
		}

		/// <summary>
		/// Stamps every line before passing it on to the wrapped handler, and
		/// feeds the game's own lines to <see cref="EventLog"/>.
		/// </summary>
		sealed class Stamped : ILogHandler
		{
			readonly ILogHandler inner;

			public Stamped(ILogHandler inner)
			{
				this.inner = inner;
			}

			public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
			{
				var utc = DateTime.UtcNow;
				var level = LogStamp.LevelOf(logType);
				Split(Flatten(format, args), out var category, out var text);
				if (LogStamp.IsOurs(category))
					EventLog.Emit(utc, level, category, text, EventLog.Waiting);
				// The finished line is passed as an argument to "{0}", so braces in the text are
				// not read as format items again.
				inner.LogFormat(logType, context, "{0}",
					$"{utc.ToString(TimeFormat, CultureInfo.InvariantCulture)} {level,-5} {category,-5} {text}");
			}

			public void LogException(Exception exception, UnityEngine.Object context)
			{
				// Exceptions are passed on unstamped and never reach the event log.
				inner.LogException(exception, context);
			}

			static string Flatten(string format, object[] args)
			{
				if (args == null || args.Length == 0)
					return format ?? "";
				try
				{
					// A format string that does not match its arguments falls back to the raw
					// format instead of throwing out of the logger.
					return string.Format(format ?? "", args);
				}
				catch (FormatException)
				{
					return format ?? "";
				}
			}
		}
	}
}
