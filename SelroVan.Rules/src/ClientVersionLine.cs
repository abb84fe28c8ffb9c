using System;
using System.Globalization;

namespace SelroVan.Rules
{
    /// <summary>
    /// The version line exchanged when a client connects: a protocol number and a
    /// build string, separated by <see cref="Separator"/>.
    /// </summary>
    public static class ClientVersionLine
    {
        /// <summary>
        /// The separator between the protocol number and the build.
        /// </summary>
        public const char Separator = '|';

        public static string Encode(int protocol, string build)
        {
            // Invariant culture keeps the number free of culture-specific digits or signs.
            return protocol.ToString(CultureInfo.InvariantCulture) + Separator + build;
        }

        /// <summary>
        /// The leading protocol number. False for an empty line and for any line
        /// that does not start with a number.
        /// </summary>
        public static bool TryReadProtocol(string line, out int protocol)
        {
            protocol = 0;
            if (string.IsNullOrWhiteSpace(line))
            {
                return false;
            }

            int separator = line.IndexOf(Separator);
            // Without a separator the whole line is the protocol token; surrounding spaces are
            // trimmed before parsing.
            string token = (separator < 0 ? line : line.Substring(0, separator)).Trim();
            // On a failed parse protocol is left at zero.
            return int.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out protocol);
        }

        /// <summary>
        /// The build component after the separator, trimmed. Empty when the line
        /// carries none.
        /// </summary>
        public static string ReadBuild(string line)
        {
            if (string.IsNullOrEmpty(line))
            {
                return "";
            }

            int separator = line.IndexOf(Separator);
            // A separator at the very end yields an empty build; only the first separator splits,
            // so later ones stay in the build.
            return separator >= 0 && separator + 1 < line.Length ? line.Substring(separator + 1).Trim() : "";
        }

    }
}
