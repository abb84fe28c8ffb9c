using System;
using System.Globalization;

namespace SelroVan.Persistence
{
    /// <summary>
    /// The game's own command line: which pipe to start, where to, and what to sign in and play
    /// with. Arguments it does not know (the engine's own, for one) are left alone; a known flag
    /// with a missing or unreadable value is an error, so a typo does not quietly start something
    /// else.
    /// </summary>
    public class CommandLineOptions
    {
        /// <summary>`--server`, `--client` or `--host`; None when no pipe was named.</summary>
        public StartMode Mode { get; private set; } = StartMode.None;
        /// <summary>`--port`: overrides the configured port.</summary>
        public ushort? Port { get; private set; }
        /// <summary>`--address`: the server a client connects to.</summary>
        public string Address { get; private set; }
        /// <summary>`--autologin`: sign in with <see cref="Account"/> and <see cref="Password"/>.</summary>
        public bool AutoLogin { get; private set; }
        /// <summary>`--account`.</summary>
        public string Account { get; private set; }
        /// <summary>`--password`.</summary>
        public string Password { get; private set; }
        /// <summary>`--character`: the character to play once signed in.</summary>
        public string Character { get; private set; }
        /// <summary>`--class`: the class to create <see cref="Character"/> with when it does not exist.</summary>
        public string Class { get; private set; }
        /// <summary>`--race`: the race to create <see cref="Character"/> with when it does not exist.</summary>
        public string Race { get; private set; }
        /// <summary>Set when `--character` is given.</summary>
        public bool AutoSelectCharacter { get; private set; }
        /// <summary>`-selrovanScreenshot`: where to write a screenshot; empty for none.</summary>
        public string Screenshot { get; private set; }
        /// <summary>`-selrovanScreenshotAfter`: seconds to wait before taking it.</summary>
        public float ScreenshotAfterSeconds { get; private set; } = 10f;
        /// <summary>`-bots`: how many load-harness bots to run; zero for none.</summary>
        public int Bots { get; private set; }
        /// <summary>`-spread world|cluster`: where the bots go.</summary>
        public BotSpread Spread { get; private set; } = BotSpread.World;
        /// <summary>`-loadCsv`: the file the load harness writes its samples to.</summary>
        public string LoadCsv { get; private set; }

        /// <summary>
        /// Reads the arguments as <see cref="Environment.GetCommandLineArgs"/> gives them: the
        /// program path first, then the flags. Throws <see cref="ArgumentException"/> naming the
        /// flag when a value is missing or cannot be read.
        /// </summary>
        public static CommandLineOptions Parse(string[] args)
        {
            var options = new CommandLineOptions();
            if (args == null) return options;

            for (int i = 1; i < args.Length; i++)
            {
                string flag = args[i];
                switch (flag)
                {
                    case "--server": options.Mode = StartMode.Server; break;
                    case "--client": options.Mode = StartMode.Client; break;
                    case "--host": options.Mode = StartMode.Host; break;
                    case "--autologin": options.AutoLogin = true; break;
                    case "--port":
                    {
                        string text = Value(args, ref i);
                        if (!ushort.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out ushort port))
                            throw Bad(flag, text, "a port number from 0 to 65535");
                        options.Port = port;
                        break;
                    }
                    case "--address": options.Address = Value(args, ref i); break;
                    case "--account": options.Account = Value(args, ref i); break;
                    case "--password": options.Password = Value(args, ref i); break;
                    case "--character":
                        options.Character = Value(args, ref i);
                        options.AutoSelectCharacter = true;
                        break;
                    case "--class": options.Class = Value(args, ref i); break;
                    case "--race": options.Race = Value(args, ref i); break;
                    case "-selrovanScreenshot": options.Screenshot = Value(args, ref i); break;
                    case "-selrovanScreenshotAfter":
                    {
                        string text = Value(args, ref i);
                        if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)
                            || !(seconds >= 0f))
                            throw Bad(flag, text, "a number of seconds, zero or more");
                        options.ScreenshotAfterSeconds = seconds;
                        break;
                    }
                    case "-bots":
                    {
                        string text = Value(args, ref i);
                        if (!int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out int bots))
                            throw Bad(flag, text, "a whole number of bots");
                        options.Bots = bots;
                        break;
                    }
                    case "-spread":
                    {
                        string text = Value(args, ref i);
                        switch (text.ToLowerInvariant())
                        {
                            case "world": options.Spread = BotSpread.World; break;
                            case "cluster": options.Spread = BotSpread.Cluster; break;
                            default: throw Bad(flag, text, "world or cluster");
                        }
                        break;
                    }
                    case "-loadCsv": options.LoadCsv = Value(args, ref i); break;
                }
            }
            return options;
        }

        // The argument after the flag at i, which it consumes. A flag at the end, or followed by
        // another flag, has no value.
        private static string Value(string[] args, ref int i)
        {
            string flag = args[i];
            if (i + 1 >= args.Length || args[i + 1].StartsWith("-", StringComparison.Ordinal))
                throw new ArgumentException("Command line: " + flag + " needs a value.");
            i++;
            return args[i];
        }

        private static ArgumentException Bad(string flag, string value, string wanted)
        {
            return new ArgumentException("Command line: " + flag + " needs " + wanted + ", got '" + value + "'.");
        }
    }
}
