using SelroVan.Rules.Flags;
using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Combat;

/// <summary>
/// The temporary combat lock — the "noquit" skill.
/// </summary>
public static class CombatLock
{
    /// <summary>
    /// How long the lock lasts, in ticks.
    /// </summary>
    public const int Ticks = 3;

    /// <summary>The skill whose affect marks the lock.</summary>
    public const string SkillName = "noquit";

    /// <summary>
    /// Locks the attacker in and returns <c>true</c>. Self-attacks and fights involving
    /// an NPC lock nobody.
    /// </summary>
    public static bool Engage(Character attacker, Character victim)
    {
        // A null on either side locks nobody and reports false, the same as a refusal.
        if (attacker == null || victim == null) return false;
        if (ReferenceEquals(attacker, victim)) return false;
        if (attacker.IsNpc || victim.IsNpc) return false;

        return Hold(attacker);
    }

    /// <summary>
    /// Refreshes one character's lock.
    /// </summary>
    public static bool Hold(Character who)
    {
        if (who == null) return false;

        // Without a "noquit" entry in the spell table there is no affect type to attach, so nobody
        // is locked.
        int skillIndex = SpellTable.IndexOf(SkillName);
        if (skillIndex == -1) return false;

        // Refresh, never stack: strip any existing lock and put a fresh one back.
        Affects.Strip(who, skillIndex);
        // The bit on the affect carries the lock flag; the modifier of zero and no location leave
        // every stat untouched.
        Affects.Add(who, new CharacterAffect
        {
            Type          = skillIndex,
            Level         = 1,
            TimeRemaining = Affects.DurationToSeconds(Ticks),
            Location      = ApplyLocation.None,
            Modifier      = 0,
            Bitvector     = (int)AffFlags.NoQuit,
        });

        // True means the lock is in place for the next three ticks.
        return true;
    }
}
