using System;
using System.Collections.Generic;
using System.Text;
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Social;

/// <summary>A player who has not switched profanity on hears a listed word
/// with the token starred out.</summary>
public static class ProfanityFilter
{
    public const char MaskCharacter = '*';

    /// <summary>
    /// Swapped whole by Load rather than edited, so a reader holding the old set never sees a
    /// half-built one.
    /// </summary>
    private static HashSet<string> _listed = new HashSet<string>(StringComparer.Ordinal);

    /// <summary>The longest token worth reading. A longer run of letters is
    /// not compared against the list.</summary>
    private const int LongestWord = 40;

    /// <summary>How many words are listed.</summary>
    public static int Count => _listed.Count;

    /// <summary>Replaces the list with <paramref name="lines"/>. One word to
    /// a line; a blank line and a line opening '#' are notes, and are
    /// ignored.</summary>
    public static void Load(IEnumerable<string>? lines)
    {
        // Built apart and only published at the end, so a reload that throws part way leaves the
        // old list in force.
        var set = new HashSet<string>(StringComparer.Ordinal);

        // A null source leaves the list empty, which turns masking off entirely.
        if (lines != null)
            foreach (string? raw in lines)
            {
                if (raw == null)
                    continue;

                string word = raw.Trim();
                if (word.Length == 0 || word[0] == '#')
                    continue;

                // Stored in the same normal form Mask compares against; a word that normalises to
                // nothing, such as a lone '-', is not stored.
                string norm = Normalise(word, 0, word.Length);
                if (norm.Length > 0)
                    set.Add(norm);
            }

        _listed = set;
    }

    /// <summary>True when <paramref name="word"/> is on the list. Both sides
    /// are folded and de-leeted before they are compared.</summary>
    public static bool Listed(string? word)
    {
        if (string.IsNullOrEmpty(word))
            return false;

        return _listed.Contains(Normalise(word, 0, word.Length));
    }

    /// <summary>True when <paramref name="listener"/> has not asked to see
    /// profanity. A mob has no say.</summary>
    public static bool Masks(Character? listener)
    {
        if (listener == null || listener.IsNpc)
            return false;

        return (listener.PlayerFlags & PlrFlags.ShowProfanity) == 0;
    }

    /// <summary>The line as <paramref name="listener"/> is to read it: the line
    /// untouched when they have switched profanity on, masked otherwise.</summary>
    public static string For(Character? listener, string line)
    {
        return Masks(listener) ? Mask(line) : line;
    }

    /// <summary>Every listed word in <paramref name="line"/>, starred out. Prose
    /// round a word is untouched, so is anyone's capital letters.</summary>
    public static string Mask(string? line)
    {
        // With an empty list nothing can match, so the line is handed back as it came, null
        // included.
        if (string.IsNullOrEmpty(line) || _listed.Count == 0)
            return line!;

        // Created only on the first match, so a line with nothing listed in it is returned as the
        // same instance.
        StringBuilder? result = null;

        int i = 0;
        while (i < line.Length)
        {
            if (!StartsToken(line[i]))
            {
                i++;
                continue;
            }

            int start = i;
            while (i < line.Length && InToken(line[i]))
                i++;

            // A word never ends on a joiner, so the token is trimmed back to
            // the last thing in it that is actually a letter.
            int end = i;
            // For example 'damn--' ends as 'damn', so the dashes are not starred. A token made
            // only of joiners cannot occur, because it must open on a StartsToken character.
            while (end > start && (!StartsToken(line[end - 1]) || line[end - 1] == '!'))
                end--;

            // Too long to be read, the whole run is passed over and left as written; i already
            // stands past it.
            if (end - start > LongestWord)
                continue;

            string norm = Normalise(line, start, end);
            if (!_listed.Contains(norm))
                continue;

            // The builder starts as a copy of the line, so only the token's own characters are
            // overwritten and the length never changes.
            result ??= new StringBuilder(line);
            for (int k = start; k < end; k++)
                result[k] = MaskCharacter;
        }

        return result?.ToString() ?? line;
    }

    /// <summary>True when <paramref name="c"/> can begin a word.</summary>
    private static bool StartsToken(char c)
    {
        // Digits and '@', '$', '!' count as letters here, so 'sh!t' is read as one token.
        return char.IsLetterOrDigit(c) || Substitute(c) != 0;
    }

    /// <summary>True when <paramref name="c"/> may sit inside one as well:
    /// '-', '_', '.' and the quotes, so a word as a player has hyphenated or
    /// boxed it is still the one word rather than two.</summary>
    private static bool InToken(char c)
    {
        return StartsToken(c) || Joiner(c);
    }

    private static bool Joiner(char c)
    {
        return c == '-' || c == '_' || c == '.' || c == '\'' || c == '`';
    }

    /// <summary>The letter a leetspeak replacement stands for, or 0 when the
    /// character is not one.</summary>
    private static char Substitute(char c)
    {
        // A digit is both a digit and a substitute, so '3' always compares as 'e'; a listed word
        // that holds digits is normalised the same way and still matches.
        return c switch
        {
            '@' => 'a',
            '$' => 's',
            '!' => 'i',
            '0' => 'o',
            '1' => 'i',
            '3' => 'e',
            '4' => 'a',
            '5' => 's',
            '7' => 't',
            '8' => 'b',
            '9' => 'g',
            _ => '\0'
        };
    }

    /// <summary>The word as it is compared: joiners dropped, substituted
    /// characters put back, letters folded to lower case, and a run of three or
    /// more of one letter cut to a single one -- 'shhhhhit' is the one word.</summary>
    private static string Normalise(string text, int start, int end)
    {
        var sb = new StringBuilder(end - start);
        char previous = '\0';
        int run = 0;

        for (int i = start; i < end; i++)
        {
            // Lower-cased before the joiner test and the substitution, so capitals and leetspeak
            // meet the same table.
            char c = char.ToLowerInvariant(text[i]);
            if (Joiner(c))
                continue;

            char n = Substitute(c);
            if (n == 0)
                n = c;

            // The run counts the substituted letter, so 'o0o' is a run of three 'o'.
            if (n == previous)
                run++;
            else
            {
                previous = n;
                run = 1;
            }

            // At the third repeat one copy is removed and later ones are skipped, so any run of
            // three or more leaves one letter: 'shhhhhit' gives 'shit', while 'ss' keeps both.
            if (run == 3)
                sb.Length -= 1;
            else if (run <= 3)
                sb.Append(n);
        }

        return sb.ToString();
    }
}
