/*
 * Casts charm person by running a chain of checks in a fixed order; each failure returns an
 * unsucceeded outcome, most of them without any message. Only after every check passes does
 * Charming bind the target to the caster. Both sides then get a line and Succeeded is set.
 * InLawRoom resolves the caster's coordinates to room data and treats a failed lookup as not
 * lawful.
 */
using SelroVan.Rules.Areas;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Groups;
using SelroVan.Rules.Messaging;

namespace SelroVan.Rules.Combat;

public static class CharmSpell
{
    public const string SkillName = "charm person";

    public const string LikeYourself = "You like yourself even better!";

    public const string OnePer20Levels = "You can only have one charmed follower per 20 levels.";

    public const string NotHere = "Cant do that here sorry.";

    public const string SoNice = "Isn't $n just so nice?";

    public const string AdoringEyes = "$N looks at you with adoring eyes.";

    public static SkillEffectEntry Entry
    {
        get
        {
            return new SkillEffectEntry
            {
                Name = SkillName,
                Effect = Cast,
            };
        }
    }

    private static SkillOutcome Cast(SkillAttempt attempt)
    {
        SkillOutcome outcome = SkillOutcomes.New();

        Character? caster = attempt.User;
        Character? target = attempt.Target;

        if (caster == null || target == null || attempt.Random == null)
        {
            return outcome;
        }

        if (ReferenceEquals(target, caster))
        {
            Say(outcome, caster, LikeYourself);

            return outcome;
        }

        if (Charming.IsCharmed(target))
        {
            return outcome;
        }

        if (Charming.IsCharmed(caster))
        {
            return outcome;
        }

        // The spell level must be at least the target's level, so equal levels pass.
        if (attempt.Level < target.Level)
        {
            return outcome;
        }

        if ((target.Immune & DamageFlags.Charm) != 0)
        {
            return outcome;
        }

        // The saving throw is rolled before the NPC check, so a player target still uses up a
        // random draw before being refused.
        if (SavingThrows.Saves(attempt.Level, target, DamageClass.Charm, attempt.Random))
        {
            return outcome;
        }

        if (!target.IsNpc)
        {
            return outcome;
        }

        // The limit of one follower per 20 levels is passed as 20; how nearby followers are
        // counted is up to Charming.WouldExceedCap.
        if (Charming.WouldExceedCap(caster, attempt.Nearby, 20))
        {
            Say(outcome, caster, OnePer20Levels);

            return outcome;
        }

        if (InLawRoom(caster))
        {
            Say(outcome, caster, NotHere);

            return outcome;
        }

        Charming.BindWithAffect(target, caster, attempt.Level, attempt.Random);

        // These lines use plain Replace rather than Act.Render, so names appear exactly as stored.
        Say(outcome, target, SoNice.Replace("$n", caster.Name));

        Say(outcome, caster, AdoringEyes.Replace("$N", target.Name));

        outcome.Succeeded = true;

        return outcome;
    }

    private static bool InLawRoom(Character? who)
    {
        if (who == null)
        {
            return false;
        }

        if (!WorldRooms.TryRoomAt(who.X, who.Y, out int vnum))
        {
            return false;
        }

        if (!WorldRooms.TryDescribe(vnum, out RoomData room))
        {
            return false;
        }

        return (room.RoomFlags & (long)RoomFlags.Law) != 0L;
    }

    private static void Say(SkillOutcome outcome, Character? who, string line)
    {
        if (outcome.Messages == null || who == null)
        {
            return;
        }

        outcome.Messages.Add(new AddressedMessage(who, GameMessage.System(line)));
    }
}
