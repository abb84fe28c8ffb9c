/*
 * Decides and applies a stun attempt. Stun works through a fixed series of refusals and then rolls
 * against StunChance. On success it puts an affect on the victim, drops them to sleeping and
 * engages CombatLock between the pair. Each refusal returns early with one message to the user and
 * no skill gain, while any attempt that reaches the roll, hit or miss, is offered to
 * SkillImprovement. Entry registers the effect under the "stun" name.
 */
using SelroVan.Rules.Areas;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Groups;
using SelroVan.Rules.Progression;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Combat
{
    /// <summary>
    /// Stun — knocks a living target out cold for a short while. Refused
    /// against yourself, your own kingdom's players, staff, and anyone
    /// already asleep.
    /// </summary>
    public static class StunSkill
    {
        public const string SkillName = "stun";
        public const int Difficulty = 2;
        /// <summary>How long a successful stun lasts, in seconds.</summary>
        public const int MinimumStunSeconds = 15;
        public const int MaximumStunSeconds = 30;

        public const string CouldNotStunAFly = "You couldn't stun a fly.";
        public const string StunWho = "Stun who?.";
        public const string NotHere = "They aren't here.";
        public const string NoAllies = "You can't stun your allies.";
        public const string NoImmortals = "Sorry, no stunning immortals.";
        public const string VeryFunny = "Very funny.";
        public const string GoodFriend = "But {0} is such a good friend!";
        public const string AlreadyOutCold = "They're already out cold.";
        public const string WhileFighting = "You can't stun while fighting.";
        public const string KnocksYouOut = "{0} knocks you out!";
        public const string YouFallStunned = "You fall to the ground, stunned!";
        public const string KnockedOutCold = "{0} is knocked out cold!";

        /// <summary>
        /// Expression-bodied, so each read builds a fresh entry wired to the private Stun method.
        /// </summary>
        public static SkillEffectEntry Entry => new SkillEffectEntry
        {
            Name = SkillName,
            Effect = new SkillEffect(Stun),
            NotLearnedMessage = CouldNotStunAFly,
        };

        /// <summary>
        /// The stun chance:
        ///   chance = skill + (user dexterity / 2)
        ///                  - (victim dexterity * 2)
        ///                  + (2 * (user level - victim level))
        /// A result that is a multiple of five is nudged up by one.
        /// </summary>
        public static int StunChance(Character user, Character victim, int skill)
        {
            // Either side null gives 0. Example: skill 50, user dexterity 20 adds 10, victim
            // dexterity 10 takes away 20, and equal levels add nothing, so the total is 40, which
            // the nudge turns into 41. Victim dexterity weighs four times as much as the user's,
            // so the result can reach zero or below. Zero becomes 1, and because C#'s remainder
            // keeps the sign, -5 becomes -4.
            if (user == null || victim == null) return 0;
            int chance = skill;
            chance += user.CurrentStat(Stat.Dexterity, 25) / 2;
            chance -= 2 * victim.CurrentStat(Stat.Dexterity, 25);
            chance += (user.Level - victim.Level) * 2;
            if (chance % 5 == 0) chance++;
            return chance;
        }

        private static SkillOutcome Stun(SkillAttempt attempt)
        {
            SkillOutcome outcome = SkillOutcomes.New();
            Character user = attempt.User;
            Character victim = attempt.Target;
            // Without a user or a random source nothing can be rolled or addressed, so an empty
            // outcome comes back with no messages at all.
            if (user == null || attempt.Random == null) return outcome;

            if (victim == null)
            {
                outcome.Messages.Add(To(user, StunWho));
                return outcome;
            }
            if (ReferenceEquals(user, victim))
            {
                outcome.Messages.Add(To(user, VeryFunny));
                return outcome;
            }
            // The kingdom check only applies when both sides are players; an NPC on either side
            // skips it and goes on to the staff check.
            if (!user.IsNpc && !victim.IsNpc && user.Kingdom == victim.Kingdom)
            {
                outcome.Messages.Add(To(user, NoAllies));
                return outcome;
            }
            if (WhoList.IsStaff(victim))
            {
                outcome.Messages.Add(To(user, NoImmortals));
                return outcome;
            }
            if (victim.IsAffectedBy(AffFlags.Sleep))
            {
                outcome.Messages.Add(To(user, AlreadyOutCold));
                return outcome;
            }

            int chance = StunChance(user, victim, attempt.Chance);
            // The roll must be strictly below the chance to succeed, so a chance of zero or less
            // can never land.
            outcome.Succeeded = attempt.Random.Percent() < chance;

            if (outcome.Succeeded)
            {
                outcome.Messages.Add(To(victim, YouFallStunned));
                outcome.Messages.Add(To(victim, string.Format(KnocksYouOut, user.Name)));
                outcome.Messages.Add(To(user, string.Format(KnockedOutCold, victim.Name)));

                // The affect carries the stunner's level and lasts a random number of seconds
                // drawn by Range between the two stun bounds.
                Affects.Add(victim, new CharacterAffect
                {
                    Type = SpellTable.IndexOf(SkillName),
                    Level = user.Level,
                    TimeRemaining = attempt.Random.Range(MinimumStunSeconds, MaximumStunSeconds),
                    Location = ApplyLocation.None,
                    Modifier = 0,
                    Bitvector = 131072,
                });
                // Refreshes the victim's cached affect state straight after the new affect is
                // added, before the position change.
                victim.RecomputeAffectCache();

                // Only ever lowers the position: a victim already at sleeping or below, in
                // Position's ordering, is left where they are.
                if (victim.Position > Position.Sleeping)
                    victim.Position = Position.Sleeping;

                CombatLock.Engage(user, victim);
            }
            else
            {
                // A miss changes nothing on the victim here; the outcome is passed to
                // SkillOutcomes.Damage with zero as the amount.
                SkillOutcomes.Damage(ref outcome, user, victim, SkillName, 0);
            }

            // Improvement is rolled with the success flag, so hits and misses can both teach, and
            // a gain is recorded in Learned only when gain.Improved is set.
            SkillGain gain = SkillImprovement.Improve(user, SkillName, outcome.Succeeded, Difficulty, attempt.Random);
            if (gain.Improved)
            {
                outcome.Learned.Add(new SkillLearned { Who = user, SkillName = SkillName, Gain = gain });
            }

            return outcome;
        }

        private static Messaging.AddressedMessage To(Character who, string line)
            => new Messaging.AddressedMessage(who, Messaging.GameMessage.System(line));
    }
}
