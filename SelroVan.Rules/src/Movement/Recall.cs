namespace SelroVan.Rules.Movement;

using Areas;
using Flags;
using Tables;

/// <summary>
/// The recall command and the word of recall spell: both send a character to his kingdom's recall point.
/// </summary>
public static class Recall
{
    public const string NotInCombat = "You can't recall in the middle of combat.";

    /// <summary>
    /// The command's refusal to a character above <see cref="MoveTollFromLevel"/> with no more than
    /// <see cref="MovesNeeded"/> stamina.
    /// </summary>
    public const string NeedMoves = "You don't have enough moves to recall. You need 100.";

    /// <summary>
    /// The character's kingdom has no recall point.
    /// </summary>
    public const string Lost = "You are completely lost.";

    /// <summary>The command's refusal to a cursed character.</summary>
    public const string Cursed = "You cannot recall from here.";

    /// <summary>The command's refusal to a character who may not quit yet.</summary>
    public const string TooSoon = "You cannot recall until some more time passes.";

    /// <summary>What the command says when it succeeds.</summary>
    public const string Weak = "The gods say,'Recalling is a weak way to return home.'";

    public const string SpellFailed = "Spell failed.";
    public const string SpellInCombat = "You can't recall in a fight spell failed.";

    public const string Prays = "{0} prays for transportation!";

    public const string Disappears = "{0} disappears.";
    public const string Appears = "{0} appears in the room.";

    /// <summary>
    /// The command only refuses for want of moves above this level.
    /// </summary>
    public const int MoveTollFromLevel = 20;

    public const int MovesNeeded = 100;

    /// <summary>
    /// The recall command: nothing for an NPC; refused in combat, for want of moves, with no recall point, when cursed or when
    /// he may not quit. On success he keeps a quarter of his stamina.
    /// </summary>
    public static RecallResult Command(Character who)
    {
        if (who is null) return default;
        if (who.IsNpc) return default;
        if (who.Fighting is not null) return Refuse(NotInCombat);
        // Exactly 100 moves is not enough: the player needs more than 100.
        if (who.Level > MoveTollFromLevel && who.Stamina <= MovesNeeded) return Refuse(NeedMoves);

        var home = KingdomRooms.RecallPosition(who.Kingdom);
        // A missing recall point is checked before the curse and no-quit checks, which decides the
        // message shown.
        if (home is null) return Refuse(Lost);
        if (who.IsAffectedBy(AffFlags.Curse)) return Refuse(Cursed);
        if (who.IsAffectedBy(AffFlags.NoQuit)) return Refuse(TooSoon);

        // The player keeps a quarter, so 403 stamina becomes 100; the caller applies StaminaAfter
        // to Spender.
        return new RecallResult { Allowed = true, Message = Weak, Destination = home.Value,
            StaminaAfter = who.Stamina / 4, Spender = who };
    }

    /// <summary>
    /// The word of recall spell cast by caster on victim: nothing for an NPC victim; refused with no recall point, when the
    /// victim is cursed or fighting. On success the caster keeps half his stamina.
    /// </summary>
    public static RecallResult Spell(Character caster, Character victim)
    {
        if (caster is null || victim is null) return default;
        // An NPC victim gets an empty result, Allowed false with no message.
        if (victim.IsNpc) return default;

        var home = KingdomRooms.RecallPosition(victim.Kingdom);
        if (home is null) return Refuse(Lost);
        if (victim.IsAffectedBy(AffFlags.Curse)) return Refuse(SpellFailed);
        if (victim.Fighting is not null) return Refuse(SpellInCombat);

        // The caster pays, keeping half: 101 stamina becomes 50.
        return new RecallResult { Allowed = true, Destination = home.Value, StaminaAfter = caster.Stamina / 2,
            Spender = caster };
    }

    private static RecallResult Refuse(string message) => new() { Allowed = false, Message = message };
}
