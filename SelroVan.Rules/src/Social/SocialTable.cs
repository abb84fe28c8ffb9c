using System;
using System.Collections.Generic;

namespace SelroVan.Rules.Social;

/// <summary>One emote, one row of <c>social.are</c>.</summary>
public sealed class SocialDefinition
{
    /// <summary>The name as typed, 'hug' for 'hug someone'.</summary>
    public string Name = "";

    /// <summary>'You hug.' Null where the file writes '$'.</summary>
    public string? CharNoArg;

    /// <summary>'$n hugs $mself.'</summary>
    public string? OthersNoArg;

    /// <summary>'You hug $M.'</summary>
    public string? CharFound;

    /// <summary>'$n hugs $N.'</summary>
    public string? OthersFound;

    /// <summary>'$n hugs you.'</summary>
    public string? VictFound;

    /// <summary>'They aren't here.'</summary>
    public string? CharNotFound;

    /// <summary>'Did that without targeting them, huh?  Weirdo.'</summary>
    public string? CharAuto;

    /// <summary>'$n hugs $mself.'</summary>
    public string? OthersAuto;

    /// <summary>The line of one of the row's eight strings.</summary>
    public string? Line(SocialMessage which)
    {
        // An enum value not listed here yields null, which renders nothing.
        switch (which)
        {
            case SocialMessage.CharNoArg: return CharNoArg;
            case SocialMessage.OthersNoArg: return OthersNoArg;
            case SocialMessage.CharFound: return CharFound;
            case SocialMessage.OthersFound: return OthersFound;
            case SocialMessage.VictFound: return VictFound;
            case SocialMessage.CharNotFound: return CharNotFound;
            case SocialMessage.CharAuto: return CharAuto;
            case SocialMessage.OthersAuto: return OthersAuto;
        }

        return null;
    }
}

/// <summary>The table of emotes, loaded from <c>social.are</c>.</summary>
/// <remarks>
/// Filled in file order and never sorted; <see cref="Find"/> walks it in that
/// order, so nothing here compares two rows.
/// </remarks>
public static class SocialTable
{
    /// <summary>The most rows the table holds.</summary>
    public const int Max = 256;

    /// <summary>
    /// Shared across the process; loading twice without Clear appends duplicates, and Find returns
    /// the earlier one.
    /// </summary>
    private static readonly List<SocialDefinition> Rows = new List<SocialDefinition>();

    /// <summary>How many rows were registered.</summary>
    public static int Count => Rows.Count;

    /// <summary>The rows, in file order.</summary>
    public static IReadOnlyList<SocialDefinition> All => Rows;

    /// <summary>Appends one. False for a row without a name, and once full.</summary>
    public static bool Register(SocialDefinition? social)
    {
        if (social == null || string.IsNullOrEmpty(social.Name))
            return false;

        // Past 256 rows the extras are refused, not evicted.
        if (Rows.Count >= Max)
            return false;

        Rows.Add(social);
        return true;
    }

    /// <summary>Drops them all.</summary>
    public static void Clear() => Rows.Clear();

    /// <summary>The first emote whose name begins with <paramref name="word"/>,
    /// or null.</summary>
    public static SocialDefinition? Find(string word)
    {
        if (string.IsNullOrEmpty(word))
            return null;

        // The first match in file order wins, so 'h' finds whichever emote beginning with 'h' was
        // loaded first.
        foreach (SocialDefinition social in Rows)
            if (social.Name.Length >= word.Length
                && string.Compare(social.Name, 0, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) == 0)
                return social;

        return null;
    }
}
