namespace SelroVan.Rules.Messaging;

using System.Text;
using Items;

/// <summary>
/// Renders an action message for one observer, replacing <c>$</c> codes with names, pronouns, arguments and objects, and
/// capitalising the first letter.
/// </summary>
public static class Act
{
    public const string Someone = "someone";
    public const string Missing = " <@@@> ";
    public const string Something = "something";

    /// <summary>
    /// Indexed by SexIndex: 0 neuter, 1 male, 2 female.
    /// </summary>
    private static readonly string[] HeShe = { "it", "he", "she" };
    private static readonly string[] HimHer = { "it", "him", "her" };
    private static readonly string[] HisHer = { "its", "his", "her" };

    /// <summary>
    /// The line <paramref name="format"/> reads to <paramref name="observer"/>. Codes: $t/$T the arguments, $n/$N the names,
    /// $e/$E, $m/$M and $s/$S the pronouns, $p/$P the objects; lower case is the actor, upper case the victim. A lone
    /// <c>$</c> at the end stays as it is; anything missing or unknown reads as <see cref="Missing"/>.
    /// </summary>
    public static string Render(string format, Character actor, Character victim, Character observer,
            string arg1 = null, string arg2 = null, Item obj1 = null, Item obj2 = null)
    {
        if (string.IsNullOrEmpty(format)) return "";

        var line = new StringBuilder(format.Length + 32);
        for (var i = 0; i < format.Length; i++)
        {
            if (format[i] != '$')
            {
                line.Append(format[i]);
                continue;
            }

            // A trailing lone $ is kept as it is, not read as a code.
            if (i + 1 >= format.Length)
            {
                line.Append('$');
                break;
            }

            // Skips past the code letter so it isn't appended as plain text.
            i++;
            line.Append(Substitute(format[i], actor, victim, observer, arg1, arg2, obj1, obj2));
        }

        return Capitalise(line.ToString());
    }

    private static string Substitute(char code, Character actor, Character victim, Character observer,
            string arg1, string arg2, Item obj1, Item obj2) => code switch
    {
        't' => arg1 ?? Missing,
        'T' => arg2 ?? Missing,
        'n' => NameOf(observer, actor),
        'N' => victim is not null ? NameOf(observer, victim) : Missing,
        'e' => HeShe[SexIndex(actor)],
        'E' => victim is not null ? HeShe[SexIndex(victim)] : Missing,
        'm' => HimHer[SexIndex(actor)],
        'M' => victim is not null ? HimHer[SexIndex(victim)] : Missing,
        's' => HisHer[SexIndex(actor)],
        'S' => victim is not null ? HisHer[SexIndex(victim)] : Missing,
        'p' => obj1 is not null ? DescribeObject(obj1) : Missing,
        'P' => obj2 is not null ? DescribeObject(obj2) : Missing,
        _ => Missing,
    };

    private static string DescribeObject(Item item) => item.ToString();

    /// <summary>
    /// How target is named to observer: his titled name when no one in particular is looking, <see cref="Someone"/> when the
    /// observer can't see him, and the observer's label for him otherwise, starred when foreign.
    /// </summary>
    public static string NameOf(Character observer, Character target)
    {
        if (target is null) return Missing;
        // With no observer, as when the line is written for a log, the full titled name is used.
        if (observer is null) return Identity.TitledName(target);
        // Visibility is checked before the observer's label is looked up, so hidden characters are
        // never named.
        if (!Visibility.CanSee(observer, target)) return Someone;

        var label = Identity.Describe(observer, target);
        return label.IsForeign ? "*" + label.Text + "*" : label.Text;
    }

    private static int SexIndex(Character who)
    {
        if (who is null) return 0;

        var sex = (int)who.Sex;
        if (sex < 0) return 0;
        // Any sex value above 2 uses the female pronouns, and a negative one the neuter.
        if (sex > 2) return 2;
        return sex;
    }

    private static string Capitalise(string line)
    {
        if (string.IsNullOrEmpty(line) || !char.IsLower(line[0])) return line;
        // Only a lower-case first letter is changed; a line starting with a star or a digit is
        // left alone.
        return char.ToUpperInvariant(line[0]) + line.Substring(1);
    }
}
