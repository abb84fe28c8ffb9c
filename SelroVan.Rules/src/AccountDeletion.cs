using System;

namespace SelroVan.Rules;

/// <summary>
/// Account deletion — the player deleting the <i>whole</i> account and every
/// character it owns, in one go.
/// </summary>
public static class AccountDeletion
{
    /// <summary>The refusal when the word typed at the prompt is not this account's password.</summary>
    public const string WrongPassword = "That is not this account's password.";

    /// <summary>The refusal when a character on this account is in the game.</summary>
    public const string InPlay = "A character on this account is in the game.  Log out first.";

    /// <summary>The refusal for an empty password, which is not a way to fall back on.</summary>
    public const string NoPassword = "Type the account's password to confirm.";

    /// <summary>
    /// How long an account that has been deleted but not removed hangs around —
    /// also how long a player with a second thought gets.
    /// </summary>
    public const int GracePeriodDays = 30;

    /// <summary>The question asked once the account and its characters are known, before their password is typed.</summary>
    public static string Confirm(string account, int characters)
    {
        // A blank account name falls back to "this account" rather than leaving a gap in the
        // sentence.
        string who = string.IsNullOrWhiteSpace(account) ? "this account" : "the account " + account;
        // Exactly one reads "its one character"; zero or more than one reads "all N of its
        // characters", so zero gives "all 0".
        string what = characters == 1 ? "its one character" : "all " + characters + " of its characters";
        return "Delete " + who + " and " + what + "?  This cannot be undone, and the names cannot be used again.  Type the password to confirm.";
    }

    /// <summary>The line said once the account's files are gone.</summary>
    public static string Deleted(string account)
    {
        return "The account " + account + " has been deleted.";
    }

    /// <summary>
    /// When a stamped account has been gone too long to come back — the cut-off a
    /// periodic sweep reaps by, so a file stamped now is only taken the far side
    /// of <see cref="GracePeriodDays"/>.
    /// </summary>
    public static DateTime CutoffFor(DateTime nowUtc)
    {
        // Subtracts the grace period, so an account stamped before this instant is past its 30
        // days; with now at day 40, the cut-off is day 10.
        return nowUtc.AddDays(-GracePeriodDays);
    }
}
