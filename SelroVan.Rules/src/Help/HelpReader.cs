using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SelroVan.Rules.Help
{
    /// <summary>
    /// Reads help.are (Wrath's load_helps): after the #HELPS marker, a level
    /// number, a keyword and the text, each string closed by a tilde, repeated
    /// until a level of 0 and the keyword $. Every entry read is registered in
    /// the help table.
    /// </summary>
    public static class HelpReader
    {
        public const string FileName = "help.are";

        /// <summary>Reads the file at the path; a missing file is reported as a problem.</summary>
        public static HelpReadResult LoadFile(string path)
        {
            // Checked first so a missing file comes back as a problem rather than an exception
            // from ReadAllText.
            if (!File.Exists(path))
            {
                return new HelpReadResult
                {
                    Problems = new List<string> { "No help file at '" + path + "'." }
                };
            }

            return Load(File.ReadAllText(path));
        }

        /// <summary>load_helps over text: returns how many entries it registered, and every complaint besides.</summary>
        public static HelpReadResult Load(string text)
        {
            HelpReadResult result = new HelpReadResult
            {
                Problems = new List<string>()
            };

            // Empty text is no entries and no problem, unlike text that lacks the marker.
            if (string.IsNullOrEmpty(text))
            {
                return result;
            }

            // Only the first marker counts; anything before it is skipped unread.
            int at = text.IndexOf("#HELPS", StringComparison.Ordinal);
            if (at < 0)
            {
                result.Problems.Add("No #HELPS section.");
                return result;
            }

            at += "#HELPS".Length;

            while (true)
            {
                int level;
                if (!ReadNumber(text, ref at, out level))
                {
                    // The file ended, or ran into text without a number -
                    // either way there is nothing more to read.
                    result.Problems.Add("Expected a level where the file ended or ran into text.");
                    // Every problem stops the reader; entries registered before it stay in the
                    // table.
                    break;
                }

                string keyword = ReadString(text, ref at);
                if (keyword == null)
                {
                    result.Problems.Add("Keyword without a closing tilde.");
                    break;
                }

                // Only level 0 with keyword $ ends the file; a $ keyword at any other level is
                // registered as an entry.
                if (level == 0 && keyword == "$")
                {
                    break;
                }

                string body = ReadString(text, ref at);
                if (body == null)
                {
                    result.Problems.Add("Text for '" + keyword + "' without a closing tilde.");
                    break;
                }

                // Registered at once, not batched, so a later error does not undo what was loaded,
                // and loading twice without HelpTable.Clear adds duplicates.
                HelpTable.Register(new HelpEntry
                {
                    Level = level,
                    Keyword = keyword,
                    Text = body
                });
                result.Loaded++;
            }

            return result;
        }

        /// <summary>fread_number: skips white space, takes an optional sign, reads digits. No digits is a stop.</summary>
        private static bool ReadNumber(string text, ref int at, out int value)
        {
            value = 0;

            while (at < text.Length && char.IsWhiteSpace(text[at]))
            {
                at++;
            }

            if (at >= text.Length)
            {
                return false;
            }

            bool negative = false;
            if (text[at] == '-')
            {
                negative = true;
                at++;
            }
            else if (text[at] == '+')
            {
                at++;
            }

            int start = at;
            while (at < text.Length && char.IsDigit(text[at]))
            {
                // No overflow check: a digit run too long for an int wraps around without an
                // error.
                value = value * 10 + (text[at] - '0');
                at++;
            }

            // A lone sign with no digits is a stop, and the sign has already been consumed.
            if (at == start)
            {
                return false;
            }

            if (negative)
            {
                value = -value;
            }

            return true;
        }

        /// <summary>fread_string: the run of text up to the closing tilde, returned with the tilde gone and line ends made plain. No tilde is null - end of file mid-string.</summary>
        private static string ReadString(string text, ref int at)
        {
            // Leading white space is skipped, so a string cannot start with blanks; trailing ones
            // before the tilde stay.
            while (at < text.Length && char.IsWhiteSpace(text[at]))
            {
                at++;
            }

            // A string cannot hold a tilde, as the first one always closes it.
            int tilde = text.IndexOf('~', at);
            if (tilde < 0)
            {
                return null;
            }

            string body = new StringBuilder(text, at, tilde - at, tilde - at).ToString();
            at = tilde + 1;

            // CRLF is joined first so it becomes one newline and not two.
            return body.Replace("\r\n", "\n").Replace('\r', '\n');
        }
    }
}
