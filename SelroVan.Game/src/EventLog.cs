/*
 * Mirrors Unity log messages into an append-only file with one JSON object per line. Info, Warn
 * and Error put the action and fields into the shared Waiting slot, make the Unity log call, and
 * clear the slot when it returns, so code handling that call can read Waiting and pass it to Emit.
 * Emit writes only after Open succeeds and before Close; otherwise it returns at once. Document
 * builds each line, with fixed keys first and caller fields after.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// The same facts Unity already logs, written as NDJSON to
    /// <c>server.ndjson</c>.
    ///
    /// Every emitter names the action and its fields; a structured field with
    /// no action is undiscoverable. NDJSON is one stream regardless of
    /// level — readers filter, the log does not split files.
    /// </summary>
    public static class EventLog
    {
        public const string FileName = "server.ndjson";

        public const string ServiceName = "selrovan-server";

        /// <summary>
        /// Null means closed. AutoFlush pushes each line to the file as soon as it is written.
        /// </summary>
        static StreamWriter writer;
        /// <summary>
        /// Set by the first failed write and reset by Open, so each opening warns at most once.
        /// </summary>
        static bool complained;

        /// <summary>The action and fields of the message being logged right now.</summary>
        public static Pending Waiting;

        /// <summary>
        /// The default value has a null Action and null Fields. Document then writes no
        /// event.action and no extra fields.
        /// </summary>
        public readonly struct Pending
        {
            public readonly string Action;
            public readonly (string Key, object Value)[] Fields;

            public Pending(string action, (string Key, object Value)[] fields)
            {
                Action = action;
                Fields = fields;
            }
        }

        public static bool IsOpen => writer != null;

        public static void Open(string directory)
        {
            // A second Open keeps the first stream, even when given another directory, until Close
            // runs.
            if (writer != null) return;
            try
            {
                // Append keeps lines from earlier runs, and ReadWrite sharing lets other processes
                // read the file while it is held. The encoding writes no byte-order mark, so a
                // fresh file starts with '{'.
                writer = new StreamWriter(
                    new FileStream(Path.Combine(directory ?? ".", FileName),
                                   FileMode.Append, FileAccess.Write, FileShare.ReadWrite),
                    new UTF8Encoding(false)) { AutoFlush = true };
                complained = false;
            }
            catch (Exception e)
            {
                // After a failure the log stays closed, and Emit does nothing.
                writer = null;
                Debug.LogWarning("[SelroVan][data] No structured log: " + e.Message + ". server.log is unaffected.");
            }
        }

        public static void Close()
        {
            // The field is cleared before disposing, so an Emit from this point returns instead of
            // touching a stream being disposed.
            StreamWriter w = writer;
            writer = null;
            // A pending action from a call still in flight is dropped along with the stream.
            Waiting = default;
            if (w == null) return;
            try { w.Dispose(); }
            catch (Exception e) { Debug.LogWarning("[SelroVan][data] Closing " + FileName + ": " + e.Message); }
        }

        public static void Info(string category, string action, string message,
                                params (string Key, object Value)[] fields)
        {
            Say(LogType.Log, category, action, message, fields);
        }

        public static void Warn(string category, string action, string message,
                                params (string Key, object Value)[] fields)
        {
            Say(LogType.Warning, category, action, message, fields);
        }

        public static void Error(string category, string action, string message,
                                 params (string Key, object Value)[] fields)
        {
            Say(LogType.Error, category, action, message, fields);
        }

        static void Say(LogType level, string category, string action, string message,
                        (string Key, object Value)[] fields)
        {
            // The action and fields ride alongside the Unity log call, for the
            // log handler to pick up while it runs.
            Waiting = new Pending(action, fields);
            try
            {
                string text = "[SelroVan][" + category + "] " + message;
                // Only Error and Warning are distinguished; every other level goes out through
                // Debug.Log.
                if (level == LogType.Error) Debug.LogError(text);
                else if (level == LogType.Warning) Debug.LogWarning(text);
                else Debug.Log(text);
            }
            finally
            {
                // The finally block clears the slot even if the log call throws, so the next
                // unrelated message cannot inherit this action and these fields.
                Waiting = default;
            }
        }

        /// <summary>Writes one document, if the log is open.</summary>
        public static void Emit(DateTime utc, string level, string category, string message, Pending pending)
        {
            // Returns when closed, whether Open never ran, Open failed, or Close ran.
            if (writer == null) return;
            try
            {
                writer.WriteLine(Document(utc, level, category, message, pending));
            }
            catch (Exception e)
            {
                // After the first failure, later failures are swallowed silently until the next
                // Open.
                if (complained) return;
                // Once, or a single bad write becomes one warning a frame.
                complained = true;
                Debug.LogWarning("[SelroVan][data] " + FileName + " stopped accepting writes: " + e.Message);
            }
        }

        /// <summary>
        /// The document as it is written — exposed so the shape can be pinned
        /// without opening a file.
        /// </summary>
        public static string Document(DateTime utc, string level, string category,
                                      string message, Pending pending)
        {
            var json = new StringBuilder(256);
            json.Append('{');
            // The time is not converted here, so the caller must pass UTC. The T and Z in the
            // format are copied literally.
            Pair(json, "@timestamp", utc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture), true);
            // A null level becomes "info". Any other level is lower-cased, so "WARNING" becomes
            // "warning".
            Pair(json, "log.level", (level ?? "INFO").ToLowerInvariant(), false);
            Pair(json, "log.logger", category, false);
            Pair(json, "service.name", ServiceName, false);
            Pair(json, "service.version", Application.version, false);
            // When Action is null or empty, the event.action key is left out rather than written
            // empty.
            if (!string.IsNullOrEmpty(pending.Action)) Pair(json, "event.action", pending.Action, false);
            Pair(json, "message", message, false);

            if (pending.Fields != null)
            {
                // Carrying the same name twice would make two keys with one
                // meaning; the fixed fields win.
                var taken = new System.Collections.Generic.HashSet<string>(StringComparer.Ordinal);
                // The seven fixed key names are reserved up front, so a caller field with any of
                // these names is skipped.
                taken.Add("@timestamp");
                taken.Add("log.level");
                taken.Add("log.logger");
                taken.Add("service.name");
                taken.Add("service.version");
                taken.Add("event.action");
                taken.Add("message");
                foreach ((string key, object value) in pending.Fields)
                {
                    // Empty keys are dropped, and a repeated key keeps its first value. Given
                    // ("id",1) then ("id",2), only "id":1 is written.
                    if (string.IsNullOrEmpty(key) || !taken.Add(key)) continue;
                    json.Append(',');
                    Key(json, key);
                    Value(json, value);
                }
            }
            json.Append('}');
            return json.ToString();
        }

        /// <summary>
        /// Fixed pairs are always written as strings, and a null value becomes "". Only the first
        /// pair omits its leading comma.
        /// </summary>
        static void Pair(StringBuilder json, string key, string value, bool first)
        {
            if (!first) json.Append(',');
            Key(json, key);
            Quoted(json, value ?? "");
        }

        static void Key(StringBuilder json, string key)
        {
            Quoted(json, key);
            json.Append(':');
        }

        static void Value(StringBuilder json, object value)
        {
            // Numbers and booleans go out unquoted, so they arrive as numbers
            // rather than as escaped strings.
            switch (value)
            {
                // A null field value becomes the JSON literal null, not the text "null".
                case null: json.Append("null"); return;
                case bool b: json.Append(b ? "true" : "false"); return;
                case byte n: json.Append(n.ToString(CultureInfo.InvariantCulture)); return;
                case sbyte n: json.Append(n.ToString(CultureInfo.InvariantCulture)); return;
                case short n: json.Append(n.ToString(CultureInfo.InvariantCulture)); return;
                case ushort n: json.Append(n.ToString(CultureInfo.InvariantCulture)); return;
                case int n: json.Append(n.ToString(CultureInfo.InvariantCulture)); return;
                case uint n: json.Append(n.ToString(CultureInfo.InvariantCulture)); return;
                case long n: json.Append(n.ToString(CultureInfo.InvariantCulture)); return;
                case ulong n: json.Append(n.ToString(CultureInfo.InvariantCulture)); return;
                // The invariant culture keeps the decimal point a dot, whatever the machine's
                // locale.
                case decimal n: json.Append(n.ToString(CultureInfo.InvariantCulture)); return;
                // The text comes from the float itself, so 0.1f prints as "0.1" rather than as its
                // widened double. The widening only feeds the NaN and infinity check.
                case float n: Number(json, n, n.ToString("R", CultureInfo.InvariantCulture)); return;
                case double n: Number(json, n, n.ToString("R", CultureInfo.InvariantCulture)); return;
            }
            // Any other type, such as an enum, is quoted using its own ToString.
            Quoted(json, value.ToString());
        }

        /// <summary>NaN and infinity are not JSON numbers; they are written as null.</summary>
        static void Number(StringBuilder json, double value, string text)
        {
            // Both NaN and positive or negative infinity land here, so a double.NaN field is
            // written as "key":null.
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                json.Append("null");
                return;
            }
            json.Append(text);
        }

        static void Quoted(StringBuilder json, string text)
        {
            json.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': json.Append("\\\""); break;
                    case '\\': json.Append("\\\\"); break;
                    case '\b': json.Append("\\b"); break;
                    case '\f': json.Append("\\f"); break;
                    case '\n': json.Append("\\n"); break;
                    case '\r': json.Append("\\r"); break;
                    case '\t': json.Append("\\t"); break;
                    default:
                        if (c < 0x20) json.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        else json.Append(c);
                        break;
                }
            }
            json.Append('"');
        }
    }
}
