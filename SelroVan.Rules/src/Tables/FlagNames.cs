using System;
using System.Collections.Generic;
using System.Text;

namespace SelroVan.Rules.Tables;

/// <summary>
/// The words flag tables print for an enum's members: each single-bit member, lower case with
/// an underscore between its words, so <c>DetectInvis</c> reads <c>detect_invis</c>.
/// </summary>
internal static class FlagNames
{
    /// <summary>Every non-zero member of <typeparamref name="T"/>, in value order, with its word.</summary>
    public static List<KeyValuePair<string, T>> Of<T>() where T : struct, Enum
    {
        var rows = new List<KeyValuePair<string, T>>();
        foreach (T value in Enum.GetValues(typeof(T)))
        {
            if (Convert.ToInt64(value) == 0) continue;
            rows.Add(new KeyValuePair<string, T>(Word(value.ToString()), value));
        }
        return rows;
    }

    /// <summary>PascalCase to lower snake case.</summary>
    public static string Word(string name)
    {
        var word = new StringBuilder(name.Length + 4);
        for (int i = 0; i < name.Length; i++)
        {
            char c = name[i];
            if (char.IsUpper(c) && i > 0) word.Append('_');
            word.Append(char.ToLowerInvariant(c));
        }
        return word.ToString();
    }
}
