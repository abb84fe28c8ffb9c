using System;
using System.Text;

namespace SelroVan.Rules.Areas
{
    /// <summary>
    /// A token stream over an ROM area file: the <c>fread_number</c>,
    /// <c>fread_letter</c>, <c>fread_flag</c>, <c>fread_word</c> and
    /// <c>fread_string</c> family. Strings are '~'-terminated.
    /// </summary>
    public sealed class AreaTokenizer
    {
        private readonly string text;

        public AreaTokenizer(string text)
        {
            this.text = text ?? throw new ArgumentNullException("text");
        }

        public int Position { get; private set; }
        /// <summary>
        /// Position can equal text.Length but never goes past it, because Get stops advancing at
        /// the end.
        /// </summary>
        public bool AtEnd => Position >= text.Length;

        /// <summary>1-based, for error messages. Counted from the start of the text on each call.</summary>
        public int Line
        {
            get
            {
                int line = 1;
                for (int i = 0; i < Position && i < text.Length; i++)
                    if (text[i] == '\n') line++;
                return line;
            }
        }

        private int Get()
        {
            if (Position >= text.Length) return -1;
            // -1 stands for the end of the text; every reader checks for it before casting to
            // char.
            return text[Position++];
        }

        private void UnGet()
        {
            // Position stays at 0, so UnGet at the start is a no-op rather than going negative.
            if (Position > 0) Position--;
        }

        /// <summary>The next significant character, does not consume it.</summary>
        public int Peek()
        {
            // SkipSpace moves Position, so it is put back to make Peek leave the stream untouched.
            int mark = Position;
            int c = SkipSpace();
            Position = mark;
            return c;
        }

        private int SkipSpace()
        {
            int c;
            do { c = Get(); } while (c != -1 && char.IsWhiteSpace((char)c));
            if (c != -1) UnGet();
            return c;
        }

        /// <summary><c>fread_letter</c>: the next significant character.</summary>
        public char ReadLetter()
        {
            int c;
            do { c = Get(); } while (c != -1 && char.IsWhiteSpace((char)c));
            // At the end of the text this returns '\0', which every caller treats as a letter it
            // does not match.
            return c == -1 ? '\0' : (char)c;
        }

        /// <summary>
        /// <c>fread_number</c>, with its <c>|</c> continuation: a number written as
        /// <c>2|3</c> is the two added.
        /// </summary>
        public int ReadNumber()
        {
            int c;
            do { c = Get(); } while (c != -1 && char.IsWhiteSpace((char)c));

            bool negative = false;
            // A sign with no digits after it, such as "- 5", throws below.
            if (c == '+') c = Get();
            else if (c == '-') { negative = true; c = Get(); }

            if (c == -1 || !IsDigit(c))
                throw new AreaFormatException(string.Format(
                    "Expected a number at line {0}, found '{1}'.", Line, Describe(c)));

            int value = 0;
            // There is no overflow check; enough digits wrap the int silently.
            while (c != -1 && IsDigit(c)) { value = value * 10 + (c - '0'); c = Get(); }
            if (negative) value = -value;

            // "2|3" gives 5. The continuation is added, not ORed, so a bit given twice is counted
            // twice.
            if (c == '|') return value + ReadNumber();

            // A single space after the number is consumed, matching the C reader, but any other
            // character is put back.
            if (c != ' ' && c != -1) UnGet();  // leave the terminator for fread_letter
            return value;
        }

        /// <summary>
        /// <c>fread_flag</c>: letters standing for bits, then any decimal digits added
        /// on. A leading <c>-</c> negates, and <c>|</c> adds the next flag.
        /// </summary>
        public long ReadFlag()
        {
            int c;
            do { c = Get(); } while (c != -1 && char.IsWhiteSpace((char)c));

            bool negative = false;
            if (c == '-') { negative = true; c = Get(); }

            long value = 0;
            if (c != -1 && !IsDigit(c))
            {
                // Letters are summed, not ORed, so "AA" gives 2 rather than 1.
                while (c != -1 && IsFlagLetter(c))
                {
                    value += FlagConvert((char)c);
                    c = Get();
                }
            }

            // Digits after letters are appended to the letter sum in decimal. For example, "B2" is
            // 2*10+2 = 22.
            while (c != -1 && IsDigit(c))
            {
                value = value * 10 + (c - '0');
                c = Get();
            }

            // A '-' applies only to this part of the value. A value after '|' has its own sign.
            if (c == '|') return (negative ? -value : value) + ReadFlag();
            if (c != ' ' && c != -1) UnGet();
            return negative ? -value : value;
        }

        /// <summary>A..Z are bits 0..25, a..z are bits 26 upward.</summary>
        public static long FlagConvert(char letter)
        {
            if (letter >= 'A' && letter <= 'Z') return 1L << (letter - 'A');
            // 'a' is bit 26 and 'z' is bit 51, so the long result holds all 52 letters.
            if (letter >= 'a' && letter <= 'z') return 1L << ((letter - 'a') + 26);
            return 0;
        }

        /// <summary>
        /// <c>fread_word</c>: a run of non-space characters, or a quoted one. The
        /// quote is for names with spaces - <c>'magic missile'</c> is one word.
        /// </summary>
        public string ReadWord()
        {
            int c;
            do { c = Get(); } while (c != -1 && char.IsWhiteSpace((char)c));

            if (c == -1) return "";

            StringBuilder builder = new StringBuilder();

            if (c == '\'' || c == '"')
            {
                while (true)
                {
                    int quoted = Get();
                    // An unclosed quote returns whatever was read up to the end of the text
                    // instead of throwing.
                    if (quoted == -1 || quoted == c) return builder.ToString();
                    builder.Append((char)quoted);
                }
            }

            builder.Append((char)c);
            while (true)
            {
                int next = Get();
                if (next == -1) return builder.ToString();
                if (char.IsWhiteSpace((char)next))
                {
                    // The white space after the word is left in the stream, so SkipToEndOfLine
                    // afterwards still sees the line's end.
                    UnGet();
                    return builder.ToString();
                }
                builder.Append((char)next);
            }
        }

        /// <summary>
        /// <c>fread_string</c>: leading white space is skipped, then everything up to
        /// the next <c>~</c> is the string. A bare <c>~</c> reads as "".
        /// </summary>
        public string ReadString()
        {
            int c = Get();
            while (c != -1 && char.IsWhiteSpace((char)c)) c = Get();

            if (c == -1)
                throw new AreaFormatException(string.Format(
                    "File ended inside a string at line {0}.", Line));

            // "~" alone gives "". Note that a '~' reached after skipped white space also counts as
            // empty.
            if (c == '~') return "";

            StringBuilder builder = new StringBuilder();
            builder.Append((char)c);

            while (true)
            {
                c = Get();
                if (c == -1)
                    throw new AreaFormatException(string.Format(
                        "File ended inside a string at line {0}.", Line));
                if (c == '~') return builder.ToString();

                // Carriage returns are dropped, so CRLF files read the same as LF ones.
                if (c == '\r') continue;

                builder.Append((char)c);
            }
        }

        public void Rewind(int position)
        {
            if (position < 0 || position > text.Length)
                throw new ArgumentOutOfRangeException(nameof(position));
            Position = position;
        }

        public void SkipToEndOfLine()
        {
            int c;
            // This stops at either '\n' or '\r', then the loop below eats a whole run of line
            // breaks, so blank lines are skipped too.
            do { c = Get(); } while (c != -1 && c != '\n' && c != '\r');

            while (!AtEnd && (text[Position] == '\n' || text[Position] == '\r')) Position++;
        }

        private static bool IsDigit(int c) => c >= '0' && c <= '9';

        private static bool IsFlagLetter(int c)
            => (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');

        private static string Describe(int c) => c == -1 ? "end of file" : ((char)c).ToString();
    }

    public class AreaFormatException : Exception
    {
        public AreaFormatException(string message) : base(message) { }
    }
}
