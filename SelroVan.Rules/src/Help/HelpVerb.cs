using System;
using System.Collections.Generic;
using System.Text;

namespace SelroVan.Rules.Help
{
    /// <summary>
    /// do_help: the phrase is matched against every entry's own keyword list (is_name - every
    /// word of the phrase must begin some keyword, case blind), out of the readable span. A
    /// matching entry with a non-negative level opens with its keywords and a rule; the phrase
    /// imotd gets the bare text.
    /// </summary>
    public static class HelpVerb
    {
        public const string NoHelp = "No help on that word.";

        public const string Separator = "\n{c============================================================{x\n";
        public const string Underline = "{c--------------------------------------------{x";

        /// <summary>The topic shown above the index when the phrase is blank.</summary>
        public const string IndexTopic = "helptitle";

        /// <summary>
        /// A blank phrase prints the helptitle topic and the index, a phrase prints
        /// the matching entries, or NoHelp when none matches.
        /// </summary>
        public static List<string> Help(Character actor, string argument, bool immortal)
        {
            List<string> lines = new List<string>();
            if (actor == null)
            {
                return lines;
            }

            // Whichever is higher, level or trust, decides what is readable.
            int trust = Math.Max(actor.Level, actor.Trust);
            string phrase = Phrase(argument);

            if (phrase.Length == 0)
            {
                lines.AddRange(Topic(actor, IndexTopic, immortal));
                lines.AddRange(Index(trust, immortal));
                return lines;
            }

            bool found = false;

            // Entries are shown in table order, which is file order.
            foreach (HelpEntry entry in HelpTable.All)
            {
                if (entry.ReadableAt > trust)
                {
                    continue;
                }

                if (!IsName(phrase, entry.MatchKeyword))
                {
                    continue;
                }

                if (found)
                {
                    // A separator between two entries that answered the one phrase.
                    lines.AddRange(Separator.Split('\n'));
                }

                // The keywords, on their own underlined line, sit over the entry's text.
                if (entry.Level >= 0 && !string.Equals(phrase, "imotd", StringComparison.OrdinalIgnoreCase))
                {
                    lines.Add(entry.Keyword);
                    lines.Add(Underline);
                }

                // A leading '.' is dropped.
                string body = entry.Text;
                if (body.Length > 0 && body[0] == '.')
                {
                    body = body.Substring(1);
                }

                // Lines split on newline alone, which works because ReadString already turned CR
                // into LF.
                lines.AddRange(body.Split('\n'));

                found = true;
            }

            if (!found)
            {
                lines.Add(NoHelp);
            }

            return lines;
        }

        /// <summary>do_help on a given topic.</summary>
        public static List<string> Topic(Character actor, string topic, bool immortal)
        {
            // Goes back through Help, so a missing topic gives NoHelp and a blank topic would list
            // the index again.
            return Help(actor, topic, immortal);
        }

        /// <summary>The index: every readable entry's keywords except those starting with "land", three to a line; immortals also see each entry's level.</summary>
        public static List<string> Index(int trust, bool immortal)
        {
            List<string> lines = new List<string>();
            StringBuilder line = new StringBuilder();
            int column = 0;

            foreach (HelpEntry entry in HelpTable.All)
            {
                if (entry.ReadableAt > trust)
                {
                    continue;
                }

                if (entry.Keyword.StartsWith("land", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // A colour code takes two characters that print as nothing, so colored keywords
                // get two more characters of width.
                bool colored = entry.Keyword.Length > 0 && entry.Keyword[0] == '{';

                if (immortal)
                {
                    // immortals get to see the level of the entry
                    string prefix = entry.Level >= 71
                        ? "{x[{R" + string.Format("{0,3}", entry.Level) + "{x] "
                        : "{x[" + string.Format("{0,3}", entry.Level) + "] ";
                    line.Append(prefix).Append(Fit(entry.Keyword, colored ? 22 : 20, colored ? 21 : 19));
                }
                else
                {
                    line.Append("{x> ").Append(Fit(entry.Keyword, colored ? 26 : 24, colored ? 25 : 23));
                }

                column++;

                // A full line holds three entries; a partial last line is flushed below.
                if (column % 3 == 0)
                {
                    lines.Add(line.ToString() + "{x");
                    line.Clear();
                }
            }

            if (line.Length > 0)
            {
                lines.Add(line.ToString() + "{x");
            }

            return lines;
        }

        /// <summary>The argument with its words joined by single spaces; tabs count as blanks.</summary>
        public static string Phrase(string argument)
        {
            string[] split = (argument ?? "").Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

            return string.Join(" ", split);
        }

        /// <summary>is_name over a phrase of any word count: every phrase word begins one of the keywords.</summary>
        public static bool IsName(string phrase, string keywords)
        {
            // Only spaces split here; Phrase has already turned tabs into single spaces.
            string[] wanted = (phrase ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            List<string> have = Words(keywords);

            // An empty phrase matches nothing, so a blank search never lists every entry.
            if (wanted.Length == 0)
            {
                return false;
            }

            foreach (string word in wanted)
            {
                bool matched = false;

                foreach (string keyword in have)
                {
                    // Prefix matching: "sw" matches "sword"; any word may match the same keyword.
                    if (keyword.StartsWith(word, StringComparison.OrdinalIgnoreCase))
                    {
                        matched = true;
                        break;
                    }
                }

                if (!matched)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>one_argument over a whole keyword field: white space separates words, quotes keep a run of words together.</summary>
        public static List<string> Words(string list)
        {
            List<string> words = new List<string>();
            string text = list ?? "";

            int at = 0;

            while (at < text.Length)
            {
                while (at < text.Length && char.IsWhiteSpace(text[at]))
                {
                    at++;
                }

                if (at >= text.Length)
                {
                    break;
                }

                char stop = ' ';

                if (text[at] == '\'' || text[at] == '"')
                {
                    // A quote opens a run that ends at the same quote, so 'magic missile' becomes
                    // one word.
                    stop = text[at++];
                }

                int begin = at;

                while (at < text.Length && text[at] != stop && !(stop == ' ' && char.IsWhiteSpace(text[at])))
                {
                    at++;
                }

                if (at > begin)
                {
                    words.Add(text.Substring(begin, at - begin));
                }

                // Steps over the closing quote or blank; an unclosed quote runs to the end of the
                // text.
                if (at < text.Length)
                {
                    at++;
                }
            }

            return words;
        }

        private static string Fit(string text, int width, int precision)
        {
            // Longer keywords are cut short, then padded, so every column keeps the same width.
            if (text.Length > precision)
            {
                text = text.Substring(0, precision);
            }

            return text.PadRight(width);
        }
    }
}
