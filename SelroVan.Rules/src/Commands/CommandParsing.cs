using System.Text;

namespace SelroVan.Rules.Commands;

// A command line split into its first word and the rest.
public struct CommandLine
{
    // LOWER-CASED. A caller that wants it echoed must remember what it typed, not this.
    public string Word;

    // Everything after the first word, skipped to its first non-space.
    public string Rest;

    /// <summary>
    /// Word is empty only for null or blank input; a quoted empty word such as '' also counts as
    /// empty.
    /// </summary>
    public bool IsEmpty => string.IsNullOrEmpty(Word);
}

// Splits a command line into its first word and the rest.
public static class CommandParsing
{
    /// <summary>
    /// This limit is not enforced by Split or OneArgument, which accept input of any length.
    /// </summary>
    public const int MaxInputLength = 256;

    // Splits a line into its command word and the rest.
    public static CommandLine Split(string input)
    {
        if (input == null)
        {
            return new CommandLine { Word = string.Empty, Rest = string.Empty };
        }

        int at = SkipSpace(input, 0);
        if (at >= input.Length)
        {
            return new CommandLine { Word = string.Empty, Rest = string.Empty };
        }

        // A line that opens with anything but a letter or digit reads as a single-character word
        // whether or not a space follows it.
        if (!IsWordCharacter(input[at]))
        {
            // A symbol word is not lowercased or quoted, so "'hello" gives the word "'" and the
            // rest "hello", which lets the table's "'" row match.
            string symbol = input.Substring(at, 1);
            return new CommandLine { Word = symbol, Rest = input.Substring(SkipSpace(input, at + 1)) };
        }

        return OneArgument(input, at);
    }

    // The first argument on its own, for a caller that has already classified its line and wants its
    // two parts without the symbol handling of `Split`.
    public static CommandLine OneArgument(string input)
    {
        return input == null
            ? new CommandLine { Word = string.Empty, Rest = string.Empty }
            : OneArgument(input, 0);
    }

    /// <summary>
    /// Without a quote, the word ends at the first plain space only; a tab or newline inside the
    /// word is kept in it.
    /// </summary>
    private static CommandLine OneArgument(string input, int at)
    {
        at = SkipSpace(input, at);

        char quote = ' ';
        // An opening quote makes the word run to the matching quote, so spaces inside it become
        // part of the word.
        if (at < input.Length && (input[at] == '\'' || input[at] == '"'))
        {
            quote = input[at];
            at++;
        }

        var word = new StringBuilder();
        while (at < input.Length)
        {
            // An unclosed quote takes the whole rest of the line as the word and leaves Rest
            // empty.
            if (input[at] == quote)
            {
                at++;
                break;
            }

            word.Append(Lower(input[at]));
            at++;
        }

        return new CommandLine { Word = word.ToString(), Rest = input.Substring(SkipSpace(input, at)) };
    }

    private static bool IsWordCharacter(char c) =>
        (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9');

    private static bool IsSpace(char c) =>
        c == ' ' || c == '\t' || c == '\n' || c == 11 || c == 12 || c == '\r';

    private static int SkipSpace(string input, int at)
    {
        while (at < input.Length && IsSpace(input[at]))
        {
            at++;
        }

        return at;
    }

    // ASCII only.
    private static char Lower(char c) => c >= 'A' && c <= 'Z' ? (char)(c + 32) : c;

    // Whether `typed` is the start of `name`, compared case-insensitively.
    public static bool IsPrefixOf(string typed, string name)
    {
        // An empty typed word is a prefix of every name; Interpreter.Find rejects it before
        // calling this.
        if (typed == null || name == null || typed.Length > name.Length)
        {
            return false;
        }

        for (int i = 0; i < typed.Length; i++)
        {
            if (Lower(typed[i]) != Lower(name[i]))
            {
                return false;
            }
        }

        return true;
    }
}
