using System;
using System.Globalization;
using System.IO;
using System.Text;
using SelroVan.Rules;

namespace SelroVan.Persistence
{
    /// <summary>
    /// The server's settings, read from a small text file.
    ///
    /// The point of this type is that a missing or bad setting is reported at startup
    /// rather than discovered later.
    /// </summary>
    public class ServerConfig
    {
        public const string DefaultFileName = "selrovan-server.cfg";

        /// <summary>Parse reads `key = value` lines. Blank lines and lines starting
        /// with # are ignored. An unknown key is an error rather than being skipped,
        /// because a typo'd setting that is silently ignored looks exactly like a
        /// setting that did not take effect.</summary>
        public static ServerConfig Parse(string text)
        {
            // Every setting not named in the text keeps its field default, so an empty or
            // comment-only file yields the same config as a missing one.
            var config = new ServerConfig();
            if (string.IsNullOrEmpty(text))
                return config;

            // Normalising CRLF first means a Windows-edited file splits into the same lines, and
            // the reported line numbers count from 1 the same way.
            string[] lines = text.Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                // Trim runs before the # test, so an indented comment is still a comment; a #
                // after a value is not stripped and becomes part of the value.
                if (line.Length == 0 || line[0] == '#')
                    continue;

                // Only the first = splits, so a value may itself contain = (a connection string
                // does). A leading = (index 0) means an empty key and is rejected like a missing
                // one.
                int equals = line.IndexOf('=');
                if (equals <= 0)
                    throw new InvalidOperationException(
                        $"{DefaultFileName} line {i + 1}: expected `key = value`, got '{line}'.");

                string key = line.Substring(0, equals).Trim();
                string value = line.Substring(equals + 1).Trim();
                // Keys may repeat; each later line overwrites the earlier, so the last occurrence
                // wins.
                Apply(config, key, value, i + 1);
            }
            return config;
        }

        private static void Apply(ServerConfig config, string key, string value, int line)
        {
            // Keys match case-insensitively, so PORT and port are the same setting.
            switch (key.ToLowerInvariant())
            {
                case "port":
                    // A port above 65535 fails to parse as ushort and is reported rather than
                    // wrapped.
                    config.Port = ParseUShort(value, key, line);
                    break;
                case "provider":
                    config.Provider = ParseProvider(value, line);
                    break;
                case "database_path":
                    // Path and connection string are taken verbatim; an empty value is accepted
                    // and left for the store to reject.
                    config.DatabasePath = value;
                    break;
                case "connection_string":
                    config.ConnectionString = value;
                    break;
                case "save_interval_seconds":
                    config.SaveIntervalSeconds = ParseFloat(value, key, line);
                    break;
                case "max_connections":
                    // ParseUShort caps the connection limit at 65535 even though the field is an
                    // int.
                    config.MaxConnections = ParseUShort(value, key, line);
                    break;
                case "allow_registration":
                    config.AllowRegistration = ParseBool(value, key, line);
                    break;
                case "mode":
                    config.Mode = ParseMode(value, line);
                    break;
                case "implementor":
                    config.Implementor = value.Trim();
                    break;
                case "download_url":
                    config.DownloadUrl = value.Trim();
                    break;
                default:
                    throw new InvalidOperationException(
                        $"{DefaultFileName} line {line}: unknown setting '{key}'. " +
                        "A typo'd key that was ignored would look like a setting that did not take effect.");
            }
        }

        private static ushort ParseUShort(string value, string key, int line)
        {
            // NumberStyles.None refuses signs, spaces, separators and decimals, so "-1", "+80" and
            // "7,777" all fail; "0" is accepted.
            if (!ushort.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out ushort result))
                throw new InvalidOperationException(
                    $"{DefaultFileName} line {line}: '{key}' needs a whole number, got '{value}'.");
            return result;
        }

        private static float ParseFloat(string value, string key, int line)
        {
            // The negated comparison also rejects NaN, since NaN > 0 is false; zero and negatives
            // fail too. "1e2" is accepted as 100.
            if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float result) || !(result > 0f))
                throw new InvalidOperationException(
                    $"{DefaultFileName} line {line}: '{key}' needs a positive number, got '{value}'.");
            return result;
        }

        private static bool ParseBool(string value, string key, int line)
        {
            // Only these six spellings count; anything else, including an empty value, is an error
            // rather than false.
            switch (value.ToLowerInvariant())
            {
                case "true":
                case "yes":
                case "1":
                    return true;
                case "false":
                case "no":
                case "0":
                    return false;
                default:
                    throw new InvalidOperationException(
                        $"{DefaultFileName} line {line}: '{key}' needs true or false, got '{value}'.");
            }
        }

        private static GameMode ParseMode(string value, int line)
        {
            switch (value.ToLowerInvariant())
            {
                case "production":
                case "prod":
                case "live":
                    return GameMode.Production;
                case "test":
                    return GameMode.Test;
                default:
                    throw new InvalidOperationException(
                        $"{DefaultFileName} line {line}: unknown mode '{value}'. Use production or test.");
            }
        }

        private static DatabaseProvider ParseProvider(string value, int line)
        {
            switch (value.ToLowerInvariant())
            {
                case "sqlite":
                    return DatabaseProvider.Sqlite;
                case "postgres":
                case "postgresql":
                    return DatabaseProvider.Postgres;
                default:
                    throw new InvalidOperationException(
                        $"{DefaultFileName} line {line}: unknown provider '{value}'. Use sqlite or postgres.");
            }
        }

        /// <summary>Load from disk, writing the defaults out if no file exists, so the
        /// first run produces something to edit rather than a silent set of
        /// assumptions.</summary>
        public static ServerConfig LoadOrCreate(string path)
        {
            // A missing file yields the defaults both on disk and in memory, so the first run
            // behaves exactly as the written file describes.
            if (!File.Exists(path))
            {
                // Writing can throw if the directory is not writable; the exception is not caught,
                // so startup fails there.
                File.WriteAllText(path, DefaultFileText(), Encoding.UTF8);
                return new ServerConfig();
            }
            // An existing but empty file parses to all defaults without being rewritten.
            return Parse(File.ReadAllText(path, Encoding.UTF8));
        }

        public static string DefaultFileText()
        {
            // The written values come from a fresh instance, so changing a field default changes
            // the generated file with it.
            var d = new ServerConfig();
            var sb = new StringBuilder();
            sb.AppendLine("# Act of War server configuration.");
            sb.AppendLine("# Lines starting with # are comments. Format is `key = value`.");
            sb.AppendLine("# An unknown key is an error rather than being ignored, so a typo is");
            sb.AppendLine("# reported at startup instead of looking like a setting that did nothing.");
            sb.AppendLine();
            sb.AppendLine("# Port the server listens on.");
            sb.AppendLine($"port = {d.Port}");
            sb.AppendLine();
            sb.AppendLine("# Persistence backend: sqlite or postgres.");
            sb.AppendLine("# postgres is not implemented yet and will refuse to start.");
            // Enum names lower-cased must stay parseable by ParseProvider and ParseMode, or a
            // freshly written file would fail to load.
            sb.AppendLine($"provider = {d.Provider.ToString().ToLowerInvariant()}");
            sb.AppendLine();
            sb.AppendLine("# SQLite database file, relative to the server's working directory.");
            sb.AppendLine($"database_path = {d.DatabasePath}");
            sb.AppendLine();
            sb.AppendLine("# Postgres connection string. Ignored unless provider = postgres.");
            // An empty right-hand side is valid: Parse accepts "key =" because the = is not at
            // position 0.
            sb.AppendLine("connection_string =");
            sb.AppendLine();
            sb.AppendLine("# How often every online character is saved, in seconds. Lower loses less");
            sb.AppendLine("# play to a crash and costs more writes.");
            // Invariant culture keeps a decimal point where some locales would write a comma that
            // ParseFloat would then refuse.
            sb.AppendLine($"save_interval_seconds = {d.SaveIntervalSeconds.ToString(CultureInfo.InvariantCulture)}");
            sb.AppendLine();
            sb.AppendLine("# Maximum simultaneous connections.");
            sb.AppendLine($"max_connections = {d.MaxConnections}");
            sb.AppendLine();
            sb.AppendLine("# Whether logging in with an unused account name creates that account.");
            sb.AppendLine($"allow_registration = {(d.AllowRegistration ? "true" : "false")}");
            sb.AppendLine();
            sb.AppendLine("# production or test.");
            sb.AppendLine("#");
            sb.AppendLine("# In TEST, every character is created fully trusted, so anyone who logs in");
            sb.AppendLine("# can run administrative commands -- `load`, and everything that follows it.");
            sb.AppendLine("# Levels and rules are unchanged; only command access differs.");
            sb.AppendLine("#");
            sb.AppendLine("# TEST ALSO DELETES THE DATABASE WHEN THE SERVER STARTS UP, so accounts and");
            sb.AppendLine("# characters do not survive a restart. That is the point of it during a");
            sb.AppendLine("# rebuild -- a schema that changed underneath a saved character is worse than");
            sb.AppendLine("# no saved character -- and it is the reason production never wipes anything.");
            sb.AppendLine("#");
            sb.AppendLine("# DO NOT SET THIS TO test ON A SERVER PLAYERS CAN REACH. It hands every one of");
            sb.AppendLine("# them the ability to conjure any item in the game.");
            sb.AppendLine($"mode = {d.Mode.ToString().ToLowerInvariant()}");
            sb.AppendLine();
            sb.AppendLine("# The account whose characters are trusted to the top of the ladder at login.");
            sb.AppendLine("#");
            sb.AppendLine("# WITHOUT THIS A PRODUCTION SERVER HAS NO ADMINISTRATOR AND CANNOT GAIN ONE: trust");
            sb.AppendLine("# starts at zero, experience stops at 70, and both `advance` and `trust` need 74.");
            sb.AppendLine("# Not needed under `mode = test`, where every character is already trusted.");
            sb.AppendLine("#");
            sb.AppendLine("# An ACCOUNT, not a character -- so rerolling does not cost you access. The grant is");
            sb.AppendLine("# applied at login and never written to the database, so deleting this line takes");
            sb.AppendLine("# the access away again at the next login.");
            sb.AppendLine("implementor =");
            sb.AppendLine();
            sb.AppendLine("# Where to send a player whose game is too old to connect.");
            sb.AppendLine("#");
            sb.AppendLine("# The server refuses a client that speaks a different protocol version, and this is");
            sb.AppendLine("# the address it names when it does. Without it the refusal still says WHAT is");
            sb.AppendLine("# wrong, which is most of the value -- but a player who is told to update and not");
            sb.AppendLine("# told where has been given half an instruction.");
            sb.AppendLine("#");
            sb.AppendLine("# Your own address if you host your own server: a player sent to somebody else's");
            sb.AppendLine("# download gets a build that cannot connect to you.");
            sb.AppendLine($"download_url = {d.DownloadUrl}");
            return sb.ToString();
        }

        /// <summary>
        /// These initialisers are the defaults both for unnamed settings and for the generated
        /// file.
        /// </summary>
        public ushort Port = 7777;
        public DatabaseProvider Provider = DatabaseProvider.Sqlite;
        public string DatabasePath = "selrovan.db";
        /// <summary>
        /// Empty by default; only meaningful when Provider is Postgres.
        /// </summary>
        public string ConnectionString = "";

        /// <summary>How often every online character is written back to the store,
        /// in seconds. State that is not written back does not survive, so this trades
        /// database writes against lost progress in a crash.</summary>
        public float SaveIntervalSeconds = 60f;
        /// <summary>
        /// Parsed as ushort, so only 0 to 65535 can come from the file.
        /// </summary>
        public int MaxConnections = 100;
        public bool AllowRegistration = true;

        /// <summary>How the server treats its own data. Test creates fully trusted
        /// characters, which makes the administrative commands reachable by anyone.</summary>
        public GameMode Mode = GameMode.Production;

        /// <summary>The account whose characters begin at the top of the trust ladder.
        ///
        /// Production grants this and nothing else: experience stops at 70 and the
        /// two commands that matter need 74, so without this a live server has no
        /// functioning administrator and no way to produce one.
        ///
        /// An account rather than a character name so that rerolling to a new
        /// character does not cost you access.</summary>
        public string Implementor = "";

        /// <summary>Where to send a player the server refused on a protocol mismatch.
        ///
        /// Without this the refusal still says what is wrong; with it the refusal
        /// ends in something a player can act on.</summary>
        public string DownloadUrl = "";
    }
}
