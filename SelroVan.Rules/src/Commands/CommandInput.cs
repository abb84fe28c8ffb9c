namespace SelroVan.Rules.Commands;

// Decides whether a line the player typed is empty, chat or a command.
public static class CommandInput
{
    // The character that turns a chat line into a command.
    public const char CommandPrefix = '/';

    // Classifies a raw line of player input without reading anything but its prefix.
    //
    // Empty: nothing but spaces, or a prefix followed by nothing but spaces.
    // Chat: not a command; the text carries no leading space.
    // Command: the text after the prefix, without its leading spaces.
    public static PlayerInput Classify(string line)
    {
        // Null input is treated the same as a blank line.
        if (line == null)
        {
            return new PlayerInput { Kind = InputKind.Empty, Text = string.Empty };
        }

        // Leading spaces before the prefix are skipped, so "  /look" is still a command.
        int first = 0;
        while (first < line.Length && IsSpace(line[first]))
        {
            first++;
        }

        if (first >= line.Length)
        {
            return new PlayerInput { Kind = InputKind.Empty, Text = string.Empty };
        }

        // Chat keeps any trailing spaces and only loses its leading ones.
        if (line[first] != CommandPrefix)
        {
            return new PlayerInput { Kind = InputKind.Chat, Text = line.Substring(first) };
        }

        // The prefix is dropped here; spaces between it and the command are skipped next, so "/
        // look" reads as "look".
        string typed = line.Substring(first + 1);

        int start = 0;
        while (start < typed.Length && IsSpace(typed[start]))
        {
            start++;
        }

        // A prefix followed by nothing but spaces is Empty rather than a command with no text.
        if (start >= typed.Length)
        {
            return new PlayerInput { Kind = InputKind.Empty, Text = string.Empty };
        }

        return new PlayerInput { Kind = InputKind.Command, Text = typed.Substring(start) };
    }

    /// <summary>
    /// Matches ASCII space, tab, line feed, vertical tab (11), form feed (12) and carriage return;
    /// other Unicode spaces count as text.
    /// </summary>
    private static bool IsSpace(char c) =>
        c == ' ' || c == '\t' || c == '\n' || c == 11 || c == 12 || c == '\r';
}
