using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Commands;

/// <summary>
/// <c>quit</c>, sourced from stock merc <c>do_quit</c> (mud/src/act_info.c): the three
/// refusals - fighting, the AFF_QUIT_DELAY lockout, and positions below stunned - in stock's
/// order, stock's wording. The transport owns the farewell line and the actual close.
/// </summary>
public static class QuitVerb
{
    public const string Fighting = "No way! You are fighting.";
    public const string RecentlyFought = "You have recently engaged in combat with players.\nYou cannot quit yet.";
    public const string NotDeadYet = "You're not DEAD yet.";
    public const string Farewell = "Thanks for playing Act of War, Cya again soon!!.";

    /// <summary>The refusal, or null when quitting may proceed.</summary>
    public static string Refusal(Character who, bool unconditional = false)
    {
        // Null or an NPC gets no refusal, so Allows is true for both.
        if (who == null || who.IsNpc)
            return null;
        // an unconditional quit skips every refusal
        if (unconditional)
            return null;
        // The order decides which line shows: a fighting character hears the fight refusal even
        // when NoQuit is on as well.
        if (who.Position == Position.Fighting)
            return Fighting;
        if (who.IsAffectedBy(AffFlags.NoQuit))
            return RecentlyFought;
        // Relies on the position order placing incapacitated and worse below stunned; stunned
        // itself may quit.
        if (who.Position < Position.Stunned)
            return NotDeadYet;
        return null;
    }

    public static bool Allows(Character who, bool unconditional = false) =>
        Refusal(who, unconditional) == null;
}
