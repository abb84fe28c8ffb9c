/*
 * Implements the tremor spell. Tremor checks that the caster stands in an indoor room and picks a
 * centre, then Shake announces the quake, records the blast circle and deals bash damage to every
 * character HarmedBy accepts. IsIndoors resolves the character's coordinates to a room number and
 * then to room data, and treats any failed lookup as outdoors. Shake is public and does none of
 * Tremor's checks itself.
 */
using SelroVan.Rules.Areas;
using SelroVan.Rules.Commands;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Tables;
using System.Collections.Generic;
using static SelroVan.Rules.Areas.RoomFlags;

namespace SelroVan.Rules.Combat;

public static class AreaSpells
{
    public const string TremorSkill = "tremor";

    public const string MustBeInside = "This spell must be cast inside.";

    public const string YouConjureTremor = "You conjure up a mighty TREMOR!";

    public const string GroundShakes = "$n forces the ground to SHAKE VIOLENTLY!";

    private static readonly Character[] EmptyRoom = new Character[0];

    public const int TremorDiceSize = 10;

    public static SkillEffectEntry TremorEntry
    {
        get
        {
            return new SkillEffectEntry
            {
                Name = TremorSkill,
                Effect = Tremor,
            };
        }
    }

    public static bool IsIndoors(Character? who)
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

        return (room.RoomFlags & (long)Indoors) != 0L;
    }

    private static SkillOutcome Tremor(SkillAttempt attempt)
    {
        SkillOutcome outcome = SkillOutcomes.New();

        Character? user = attempt.User;

        // A missing caster or random source returns before any message or damage is added.
        if (user == null || attempt.Random == null)
        {
            return outcome;
        }

        if (!IsIndoors(user))
        {
            outcome.Messages.Add(To(user, MustBeInside));

            return outcome;
        }

        // The blast centres on the target only within the spell's reach, and on the caster otherwise.
        Character? target = attempt.Target;
        if (target != null && !SkillRanges.Within(SkillRangeVerb.BandOf(SpellTable.Find(TremorSkill)!.Value), Distance(user, target)))
        {
            target = null;
        }

        return Shake(user, target, attempt.Nearby, attempt.Level, attempt.Random);
    }

    public static SkillOutcome Shake(Character? caster, Character? target, IReadOnlyList<Character>? nearby, int level, IRandomSource? random)
    {
        SkillOutcome outcome = SkillOutcomes.New();

        if (caster == null || random == null)
        {
            return outcome;
        }

        outcome.Succeeded = true;
        outcome.Messages.Add(To(caster, YouConjureTremor));

        Character? centre = AreaEffect.CentreOf(caster, target);

        outcome.Blast = AreaEffect.BlastAt(centre);

        List<Character> harmed = AreaEffect.HarmedBy(caster, centre, nearby);

        // Every non-caster inside the circle sees the shaking line, including those HarmedBy left
        // out, because this loop checks only distance.
        foreach (Character bystander in nearby ?? EmptyRoom)
        {
            if (bystander != null && !ReferenceEquals(bystander, caster) && AreaEffect.Within(centre, bystander))
            {
                outcome.Messages.Add(
                    new AddressedMessage(
                        bystander,
                        GameMessage.System(Act.Render(GroundShakes, caster, null, bystander))));
            }
        }

        int total = 0;
        bool dead = false;

        // Each victim gets its own Dice(level, 10) roll, so two victims in the same blast can take
        // different amounts.
        foreach (Character victim in harmed)
        {
            SkillOutcomes.Damage(
                ref outcome,
                caster,
                victim,
                TremorSkill,
                random.Dice(level, TremorDiceSize),
                DamageClass.Bash);

            // outcome.Damage and outcome.Killed are read after each SkillOutcomes.Damage call and
            // gathered here. After the loop the sum and the any-killed flag overwrite them, so the
            // outcome reports the whole blast.
            total += outcome.Damage;
            dead |= outcome.Killed;
        }

        outcome.Damage = total;
        outcome.Killed = dead;

        return outcome;
    }

    /// <summary>
    /// Plain straight-line distance, used only for the range check in Tremor.
    /// </summary>
    private static float Distance(Character from, Character to)
    {
        float dx = to.X - from.X;
        float dy = to.Y - from.Y;
        return (float)System.Math.Sqrt(dx * dx + dy * dy);
    }

    private static AddressedMessage To(Character? who, string line)
    {
        return new AddressedMessage(who, GameMessage.System(line));
    }
}
