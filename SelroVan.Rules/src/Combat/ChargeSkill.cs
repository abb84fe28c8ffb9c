/*
 * Implements a mounted charge. Gate refuses unless the user rides something and wields a weapon,
 * then Charge rolls against the attempt's chance. A success dazes the target, drops it to resting
 * and resolves one main-hand blow. Both branches report learning with the success flag.
 */
using SelroVan.Rules.Commands;

namespace SelroVan.Rules.Combat;

public static class ChargeSkill
{
    public const string SkillName = "charge";

    public const string LevelMessage = "Charge? What's that?";

    public const string NeedMountMessage = "You must be riding something to charge!";

    public const string NeedWeaponMessage = "You need to wield a weapon to make charge effective.";

    public const int DazeRounds = 3;

    public static SkillEffectEntry Entry
    {
        get
        {
            return new SkillEffectEntry
            {
                Name = SkillName,
                Effect = Charge,
                NotLearnedMessage = LevelMessage,
                Gate = Gate,
            };
        }
    }

    private static SkillVeto Gate(Character? user, Character? target)
    {
        if (user == null)
        {
            // A null user passes the gate, and Charge then returns an empty outcome for it.
            return SkillVeto.Allowed;
        }

        if (!Mounts.IsMounted(user))
        {
            return SkillVeto.No(SkillRefusal.BadTarget, NeedMountMessage);
        }

        if (user.MainHand.IsUnarmed)
        {
            return SkillVeto.No(SkillRefusal.BadTarget, NeedWeaponMessage);
        }

        return SkillVeto.Allowed;
    }

    private static SkillOutcome Charge(SkillAttempt attempt)
    {
        SkillOutcome outcome = SkillOutcomes.New();

        Character? user = attempt.User;
        Character? target = attempt.Target;

        if (user == null || target == null || attempt.Random == null)
        {
            return outcome;
        }

        outcome.Succeeded = attempt.Random.Percent() < attempt.Chance;

        if (!outcome.Succeeded)
        {
            // A failed roll still records a zero-damage hit under the skill's name before the
            // failed learning check.
            SkillOutcomes.Damage(ref outcome, user, target, SkillName, 0, DamageClass.Bash);

            SkillOutcomes.Learn(outcome.Learned, user, SkillName, false, attempt.Random);

            return outcome;
        }

        ControlSkills.Daze(target, attempt, DazeRounds);

        // The daze and the drop to Resting happen before the blow, so OneHit sees the target
        // already resting.
        target.Position = Position.Resting;

        AttackResult hit = AttackResolver.OneHit(user, target, user.MainHand, attempt.Random, false, outcome.Learned, SkillName);

        // When NoSwing is set no damage is recorded at all, while a swing that misses records
        // zero.
        if (!hit.NoSwing)
        {
            SkillOutcomes.Damage(ref outcome, user, target, SkillName, hit.Hit ? hit.Damage : 0, hit.DamageType);
        }

        SkillOutcomes.Learn(outcome.Learned, user, SkillName, true, attempt.Random);

        return outcome;
    }
}
