using System.Collections.Generic;
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Progression
{
    /// <summary>
    /// Per-tick health/mana/stamina recovery.
    ///
    /// The number of points a character regains per tick depends on whether
    /// it's an NPC or a player, its stats/level/class, optional "fast
    /// healing"/"meditation" passive skills (which only improve while the
    /// matching pool is not full; see <see cref="SkillImprovement"/>), its
    /// position (sleeping/resting help, fighting hurts), and ailments
    /// (poison/plague/haste/slow cut healing down).
    ///
    /// Each figure is itself capped by what the character actually still
    /// needs (`max(0, min(gain, needed))`), so this never overshoots the
    /// effective maximum.
    /// </summary>
    public static class Regeneration
    {
        public const string FastHealingSkill = "fast healing";
        public const string MeditationSkill = "meditation";

        public const int RegenSkillDifficulty = 8;

        /// <summary>
        /// Default real-time tick interval (~8 seconds) for callers that
        /// drive <see cref="Tick"/>; the rules layer itself has no notion
        /// of wall-clock time.
        /// </summary>
        public const float DefaultTickSeconds = 8f;

        /// <summary>Health gained by one tick. `learned` (optional) collects skill improvements.</summary>
        public static int HealthGain(Character character, IRandomSource random, ICollection<SkillLearned> learned = null)
        {
            if (character == null || character.IsDead) return 0;

            int gain;
            if (character.IsNpc)
            {
                gain = 5 + character.Level;
                if (character.IsAffectedBy(AffFlags.Regeneration)) gain *= 2;
                gain = ApplyNpcPosition(gain, character.Position);
            }
            else
            {
                int con = character.CurrentStat(Stat.Constitution);
                // Floored at 3. For example, Constitution 15 at level 10 gives 15 - 3 + 5 = 17.
                gain = Max(3, con - 3 + character.Level / 2);

                if (character.TryGetClass(out var cls))
                {
                    // This can be negative when HpGainMax is below 10. It is added after the floor
                    // of 3, so gain can drop under 3. The final Max(0, ...) still keeps the result
                    // from going below zero.
                    gain += cls.HpGainMax - 10;
                }

                gain = ApplyRegenSkill(character, FastHealingSkill, gain, random, character.Health < character.EffectiveMaxHealth, learned);
                gain = ApplyPlayerPosition(gain, character.Position);
            }

            gain = ApplyAilments(character, gain);
            int needed = character.EffectiveMaxHealth - character.Health;
            // needed can be negative when Health is above EffectiveMaxHealth. The outer Max turns
            // that into 0, so regeneration never drains.
            return Max(0, gain < needed ? gain : needed);
        }

        /// <summary>Mana gained by one tick. `learned` (optional) collects skill improvements.</summary>
        public static int ManaGain(Character character, IRandomSource random, ICollection<SkillLearned> learned = null)
        {
            if (character == null || character.IsDead) return 0;

            int gain;
            if (character.IsNpc)
            {
                gain = 5 + character.Level;
                gain = ApplyNpcPosition(gain, character.Position);
            }
            else
            {
                // For example, Wisdom 14, Intelligence 16 and level 10 give 40 / 2 = 20 before the
                // skill bonus.
                gain = (character.CurrentStat(Stat.Wisdom) + character.CurrentStat(Stat.Intelligence) + character.Level) / 2;
                gain = ApplyRegenSkill(character, MeditationSkill, gain, random, character.Mana < character.EffectiveMaxMana, learned);

                // Halving comes after the meditation bonus, so the bonus is halved as well.
                if (character.TryGetClass(out var cls) && !cls.GainsMana)
                {
                    gain /= 2;
                }

                gain = ApplyPlayerPosition(gain, character.Position);
            }

            gain = ApplyAilments(character, gain);
            int needed = character.EffectiveMaxMana - character.Mana;
            return Max(0, gain < needed ? gain : needed);
        }

        /// <summary>Stamina gained by one tick.</summary>
        public static int StaminaGain(Character character)
        {
            if (character == null || character.IsDead) return 0;

            int gain;
            if (character.IsNpc)
            {
                gain = character.Level;
            }
            else
            {
                gain = Max(15, character.Level);

                int dex = character.CurrentStat(Stat.Dexterity);
                if (character.Position == Position.Sleeping) gain += dex;
                else if (character.Position == Position.Resting) gain += dex / 2;
            }

            gain = ApplyAilments(character, gain);
            // Stamina is capped against MaxStamina, while health and mana use their effective
            // maximums.
            int needed = character.MaxStamina - character.Stamina;
            return Max(0, gain < needed ? gain : needed);
        }

        /// <summary>
        /// Computes one full regeneration tick and applies it to the
        /// character. The systems layer should call this roughly every
        /// <see cref="DefaultTickSeconds"/> seconds.
        /// </summary>
        public static RegenTick Tick(Character character, IRandomSource random)
        {
            // Learned is created before the dead check, so callers always get a non-null list.
            var tick = new RegenTick { Learned = new List<SkillLearned>() };
            if (character == null || character.IsDead) return tick;

            // Health and mana both append any improvements to the same Learned list.
            tick.Health = HealthGain(character, random, tick.Learned);
            tick.Mana = ManaGain(character, random, tick.Learned);
            tick.Stamina = StaminaGain(character);

            // Each gain is already capped by what is needed. ClampPools is the final guard on the
            // stored values.
            character.Health += tick.Health;
            character.Mana += tick.Mana;
            character.Stamina += tick.Stamina;
            character.ClampPools();

            return tick;
        }

        private static int ApplyRegenSkill(Character character, string skillName, int gain, IRandomSource random, bool needsIt, ICollection<SkillLearned> learned)
        {
            // Without a random source there is no skill bonus and no improvement. The base gain
            // passes through unchanged.
            if (random == null) return gain;

            int percent = character.Skills.Get(skillName);
            if (percent <= 0) return gain;

            int roll = random.Percent();
            if (roll >= percent) return gain;

            // The bonus only happens when the roll is under the skill percent, and it scales with
            // the roll itself. For example, gain 20 and roll 30 gives 20 + 600/100 = 26. Integer
            // division drops fractions.
            gain += (roll * gain) / 100;
            // needsIt is worked out before this tick is applied, so the skill can only improve
            // while the pool is below its maximum.
            if (needsIt)
            {
                SkillImprovement.Improve(character, skillName, true, RegenSkillDifficulty, random, learned);
            }

            return gain;
        }

        private static int ApplyPlayerPosition(int gain, Position position)
        {
            switch (position)
            {
                case Position.Sleeping: return gain;
                case Position.Resting: return gain / 2;
                case Position.Fighting: return gain / 6;
                // Any other position, such as standing, gets a quarter.
                default: return gain / 4;
            }
        }

        private static int ApplyNpcPosition(int gain, Position position)
        {
            switch (position)
            {
                // Sleeping NPCs get one and a half times the gain. For example, 20 becomes 30.
                case Position.Sleeping: return (3 * gain) / 2;
                case Position.Resting: return gain;
                case Position.Fighting: return gain / 3;
                default: return gain / 2;
            }
        }

        private static int ApplyAilments(Character character, int gain)
        {
            // The ailment divisions stack and each one truncates. Poison plus plague turns 64 into
            // 16 and then 2.
            if (character.IsAffectedBy(AffFlags.Poison)) gain /= 4;
            if (character.IsAffectedBy(AffFlags.Plague)) gain /= 8;
            if (character.IsAffectedBy(AffFlags.Haste) || character.IsAffectedBy(AffFlags.Slow)) gain /= 2;

            gain /= Conditions.RegenerationDivisor(character);

            return gain;
        }

        private static int Max(int a, int b) => a > b ? a : b;
    }
}
