using System;
using System.Collections.Generic;

namespace SelroVan.Rules;

/// <summary>
/// Character deletion — the player deleting one of their *own* characters.
/// The name is checked against the characters the account owns.
/// </summary>
public static class CharacterDeletion
{
    /// <summary>
    /// The reply when the name typed is not one of the account's own characters,
    /// or it is but the account has none to delete — which is the same thing, so
    /// the two are not told apart. Deliberately silent about which it was.
    /// </summary>
    public const string NotYours = "No such character.";

    /// <summary>The refusal when a character on this account is in the game.</summary>
    public const string InPlay = "That character is in the game.  Log out first.";

    /// <summary>The question asked once the name checks out, before the word is typed.</summary>
    public static string Confirm(string name)
    {
        return "Delete " + name + "?  This cannot be undone, and the name cannot be used again.";
    }

    /// <summary>The line said once the character's file is gone.</summary>
    public static string Deleted(string name)
    {
        return name + " has been deleted.";
    }

    /// <summary>
    /// Whether one of the account's characters may go — the check that keeps a
    /// player from deleting someone else's, or one that is in the game.
    /// </summary>
    /// <returns>
    /// <see langword="null"/> if it may go, otherwise one of the two lines of
    /// refusal — <see cref="NotYours"/> for a name the account does not own,
    /// <see cref="InPlay"/> for one it does while that character is in the game.
    /// Not owned wins over in play, because only the first tells a stranger
    /// nothing.
    /// </returns>
    public static string? Refusal(string? name, IReadOnlyList<string>? owned, bool inPlay)
    {
        // A blank name or no list answers NotYours before the in-play flag is looked at, so an
        // unknown name never learns whether anything is logged in.
        if (string.IsNullOrWhiteSpace(name) || owned is null)
            return NotYours;

        bool mine = false;
        // The name is matched trimmed and case-insensitively, so " bob" and "Bob" both find "bob".
        foreach (string character in owned)
            if (string.Equals(character, name.Trim(), StringComparison.OrdinalIgnoreCase))
            { mine = true; break; }

        if (!mine)
            return NotYours;

        // Only an owned name reaches the in-play check; null means deletion may go ahead.
        return inPlay ? InPlay : null;
    }
}
