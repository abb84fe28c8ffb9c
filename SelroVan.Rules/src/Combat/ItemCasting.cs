using SelroVan.Rules.Flags;
using SelroVan.Rules.Items;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Combat;

/// <summary>
/// Casts a spell from a magic item: resolves the target by the spell's target type, runs
/// the spell's effect, and reports whether the cast starts a fight.
/// </summary>
public static class ItemCasting
{
    /// <summary>The refusal when no target can be found.</summary>
    public const string CannotDoThat = "You can't do that.";

    /// <summary>
    /// The hostility cancel for an offensive character spell.
    /// </summary>
    public const string NotRight = "Something isn't right...";

    /// <summary>The hostility cancel for an offensive object-or-character spell, spelled as the game prints it.</summary>
    public const string NotRightMisspelled = "Somehting isn't right...";

    /// <summary>
    /// Whether the spell exists and has an effect that can be run.
    /// </summary>
    public static bool CanFire(string spellName)
    {
        if (string.IsNullOrEmpty(spellName)) return false;

        // Both a spell table entry and a written effect are needed; either alone is not enough to
        // fire.
        return SpellTable.Find(spellName) != null
            && SkillEffects.Find(spellName) != null;
    }

    /// <summary>
    /// Casts the named spell at the given level on behalf of the caster.
    /// </summary>
    public static ItemCastResult Cast(
        Character caster,
        string spellName,
        int level,
        Character victim,
        Item target,
        IRandomSource random,
        System.Collections.Generic.IReadOnlyList<Character> nearby = null,
        float now = 0f,
        float roundSeconds = 0f)
    {
        var result = new ItemCastResult { Outcome = SkillOutcomes.New() };

        if (caster == null || string.IsNullOrEmpty(spellName))
        {
            result.Refusal = ItemCastRefusal.NoSuchSpell;
            return result;
        }

        SpellInfo? spell = SpellTable.Find(spellName);
        if (spell == null)
        {
            result.Refusal = ItemCastRefusal.NoSuchSpell;
            return result;
        }

        SkillEffectEntry? effect = SkillEffects.Find(spellName);
        if (effect == null)
        {
            // A known spell whose effect has not been written.
            result.Refusal = ItemCastRefusal.NotImplemented;
            return result;
        }

        // The target rules may replace the passed victim and item, and a refusal fills in the
        // result's reason and message.
        if (!Resolve(spell.Value.target, caster, ref victim, ref target, ref result))
        {
            return result;
        }

        result.Victim = victim; // what line victim ends up holding afterwards

        var attempt = new SkillAttempt
        {
            User      = caster,
            Target    = victim,
            TargetItem = target,
            Nearby    = nearby,
            Argument  = null,
            SkillName = spellName,
            Chance    = 0,
            Level     = level,
            Random    = random,
            // Time enters through SkillAttempt.Now/RoundSeconds; nothing here reads
            // DateTime.Now directly.
            Now = now,
            RoundSeconds = roundSeconds,
        };

        // The spell's own effect decides success; Cast only records that it ran.
        result.Outcome = effect.Value.Effect(attempt);
        result.Cast    = true;

        // Read after resolution, so a victim picked from the caster's fight can start the fight
        // too.
        result.ShouldEngage = StartsAFight(spell.Value.target, caster, victim, target);

        return result;
    }

    /// <summary>
    /// Resolves the victim and target item for the spell's target type.
    /// </summary>
    /// <remarks>
    /// A refusal sets the result's refusal and message and returns <c>false</c>.
    /// </remarks>
    private static bool Resolve(TargetType column, Character caster,
                                ref Character victim, ref Item target, ref ItemCastResult result)
    {
        switch (column)
        {
            case TargetType.Ignore:
                victim = null;
                target = null;
                return true;

            case TargetType.CharSelf:
                // A self or defensive spell with no named victim lands on the caster.
                victim = victim ?? caster;
                target = null;
                return true;

            case TargetType.CharOffensive:
                // Without a named victim, the caster's current opponent is used.
                if (victim == null) victim = caster.Fighting;

                if (victim == null)
                {
                    return Refuse(ref result, ItemCastRefusal.NoTarget, CannotDoThat);
                }

                // Casting on oneself passes even where the hostility check would refuse.
                if (!Hostility.CanSpell(caster, victim) && !ReferenceEquals(victim, caster))
                {
                    return Refuse(ref result, ItemCastRefusal.Protected, NotRight);
                }

                target = null;
                return true;

            case TargetType.CharDefensive:
                victim = victim ?? caster;
                target = null;
                return true;

            case TargetType.ObjInv:
                if (target == null)
                {
                    return Refuse(ref result, ItemCastRefusal.NoTarget, CannotDoThat);
                }

                victim = null;
                return true;

            case TargetType.ObjCharOff:
                // Only when both are missing does the current opponent step in; a named item alone
                // is kept.
                if (victim == null && target == null)
                {
                    victim = caster.Fighting;

                    if (victim == null)
                    {
                        return Refuse(ref result, ItemCastRefusal.NoTarget, CannotDoThat);
                    }
                }

                if (victim != null)
                {
                    if (!Hostility.CanSpell(caster, victim) && !ReferenceEquals(victim, caster))
                    {
                        // This branch prints the misspelled line, unlike the pure character spell
                        // above.
                        return Refuse(ref result, ItemCastRefusal.Protected, NotRightMisspelled);
                    }

                    target = null;
                }

                return true;

            case TargetType.ObjCharDef:
                // A victim wins; the target item is cleared only then.
                if (victim == null && target == null)
                {
                    victim = caster;
                }
                else if (victim != null)
                {
                    target = null;
                }

                return true;

            default:
                // An unknown target type refuses with no message to show.
                return Refuse(ref result, ItemCastRefusal.NoSuchSpell, null);
        }
    }

    private static bool Refuse(ref ItemCastResult result, ItemCastRefusal why, string message)
    {
        result.Refusal = why;
        result.Message = message;
        return false;
    }

    /// <summary>
    /// Whether an offensive cast on a victim other than the caster or the caster's own
    /// follower starts a fight.
    /// </summary>
    private static bool StartsAFight(TargetType column, Character caster, Character victim, Item target)
    {
        // Casting on one's own follower never starts a fight, nor does an offensive spell aimed at
        // an item.
        return (column == TargetType.CharOffensive
                || (column == TargetType.ObjCharOff && victim != null && target == null))
            && victim != null
            && !ReferenceEquals(victim, caster)
            && !ReferenceEquals(victim.Master, caster);
    }
}
