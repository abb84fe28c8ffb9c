using System.Text;
using SelroVan.Rules.Progression;

namespace SelroVan.Rules.Commands;

/// <summary>
/// Slurs what a drunk character says. The drunker the speaker, the more letters come out wrong:
/// a letter is garbled with a chance of its share of the drunk condition, and the sounds that
/// slur easiest (s, r and the vowels) are touched first.
/// </summary>
public static class DrunkSpeech
{
    /// <summary>Above this drunkenness a letter may slur; the same line as being drunk at all.</summary>
    public const int SoberLimit = 10;

    /// <summary>The text as the speaker manages to say it; unchanged for the sober and for NPCs.</summary>
    public static string Slurred(Character speaker, string text, IRandomSource random)
    {
        if (speaker == null || speaker.IsNpc || string.IsNullOrEmpty(text) || random == null) return text;
        if (!Conditions.IsDrunk(speaker)) return text;

        int drunk = Conditions.Of(speaker, Condition.Drunk);
        var said = new StringBuilder(text.Length + 8);
        foreach (char letter in text)
        {
            char lower = char.ToLowerInvariant(letter);
            int threshold = ThresholdFor(lower);
            // A letter is only at risk once the speaker is past its threshold, and then slurs
            // with a chance that grows with how far past it they are.
            if (threshold < 0 || drunk <= threshold || random.Percent() > (drunk - threshold) * 2)
            {
                said.Append(letter);
                continue;
            }

            said.Append(Garble(letter, lower, random));
        }
        return said.ToString();
    }

    /// <summary>How drunk a speaker must be before this letter slurs; -1 for one that never does.</summary>
    private static int ThresholdFor(char lower)
    {
        switch (lower)
        {
            case 's': return SoberLimit;
            case 'a': case 'e': case 'i': case 'o': case 'u': return SoberLimit + 2;
            case 'r': case 'l': return SoberLimit + 4;
            default: return char.IsLetter(lower) ? SoberLimit + 8 : -1;
        }
    }

    private static string Garble(char letter, char lower, IRandomSource random)
    {
        bool upper = char.IsUpper(letter);
        string slur;
        switch (lower)
        {
            case 's': slur = "sh"; break;
            case 'r': slur = "rr"; break;
            case 'l': slur = "ll"; break;
            case 'a': case 'e': case 'i': case 'o': case 'u':
                // A vowel is drawn out, or swallowed into a hiccup.
                slur = random.Range(0, 2) == 0 ? "*hic*" : new string(lower, 2);
                break;
            default:
                // Any other letter comes out as its neighbour in the alphabet.
                slur = ((char)(lower == 'z' ? 'y' : lower + 1)).ToString();
                break;
        }
        return upper && slur.Length > 0 && slur[0] != '*'
            ? char.ToUpperInvariant(slur[0]) + slur.Substring(1)
            : slur;
    }
}
