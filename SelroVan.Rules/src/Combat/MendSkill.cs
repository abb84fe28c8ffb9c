/*
 * Resolves the mend skill on a carried armour or weapon. Three refusals (no target, an item not in
 * the inventory, a wrong item type) cost nothing. Past them, the skill is improved, a percentage
 * is rolled against the user's skill, and a pass raises the item's Condition by an amount that
 * grows with the roll.
 */
using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Progression;

namespace SelroVan.Rules.Combat
{
    public static class MendSkill
    {
        public const string SkillName = "mend";
        public const int Difficulty = 4;
        public const int RepairPerRoll = 2;

        public const string Huh = "Huh?";
        public const string MendWhat = "Mend what?";
        public const string NotCarried = "You don't seem to have this item.";
        public const string CannotMendThat = "You can't mend that.";
        public const string Failed = "You fail.";
        public const string WorkOnIt = "You work on it.";
        public const string YouMend = "You mend {0}.";

        // `Condition` is a percentage.
        public const int MaxCondition = 100;

        public static SkillEffectEntry Entry => new SkillEffectEntry
        {
            Name = SkillName,
            Effect = Mend,
            NotLearnedMessage = Huh
        };

        /// <summary>
        /// The roll's tens digit times RepairPerRoll: a roll of 47 gives 4 * 2 = 8 points, and any
        /// roll under 10 gives nothing.
        /// </summary>
        public static int RepairFor(int roll) { return (roll / 10) * RepairPerRoll; }

        private static SkillOutcome Mend(SkillAttempt attempt)
        {
            SkillOutcome outcome = SkillOutcomes.New();
            Character user = attempt.User;
            Item target = attempt.TargetItem;
            if (user == null || attempt.Random == null) { return outcome; }

            // A mend with nothing to point at does not gamble.
            if (target == null)
            {
                outcome.Messages.Add(To(user, MendWhat));
                return outcome;
            }

            // Which is what bars you from mending someone else's kit.
            if (!user.Inventory.Contains(target))
            {
                outcome.Messages.Add(To(user, NotCarried));
                return outcome;
            }

            // Only armour and weapons have a condition to knock.
            if (target.Type != ItemType.Armor && target.Type != ItemType.Weapon)
            {
                outcome.Messages.Add(To(user, CannotMendThat));
                return outcome;
            }

            // Improvement is tried with success: true before the roll, so the user can learn from
            // a mend that then fails.
            SkillGain gain = SkillImprovement.Improve(
                user, SkillName,
                success: true, difficultyMultiplier: Difficulty, attempt.Random);

            if (gain.Improved)
            {
                outcome.Learned.Add(
                    new SkillLearned { Who = user, SkillName = SkillName, Gain = gain });
            }

            int percent = attempt.Random.Percent();
            // The roll must not exceed the user's skill: with a skill of 60, a roll of 60 repairs
            // 12 and a roll of 61 fails.
            if (percent > SkillLookup.Of(user, SkillName))
            {
                outcome.Messages.Add(To(user, Failed));
                return outcome;
            }

            target.Condition += RepairFor(percent);
            // Clamped so a repair never lifts Condition past 100.
            if (target.Condition > MaxCondition) { target.Condition = MaxCondition; }

            outcome.Messages.Add(To(user, WorkOnIt));
            outcome.Messages.Add(To(user, string.Format(YouMend, target.ShortDescription)));
            outcome.Succeeded = true;
            return outcome;
        }

        private static AddressedMessage To(Character who, string line)
        {
            return new AddressedMessage(who, GameMessage.System(line));
        }
    }
}
