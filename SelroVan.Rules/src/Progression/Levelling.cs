using System;
using System.Collections.Generic;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Progression
{
    /// <summary>
    /// Advancing a level: what a character gains when experience carries it over one.
    /// </summary>
    public static class Levelling
    {
        /// <summary>
        /// The level from which the hit point and mana gains of a level are cut down to a
        /// single point each.
        /// </summary>
        public const int TaperLevel = 51;

        /// <summary>The last level at which a level gain still grants a train.</summary>
        public const int LastTrainLevel = 50;

        /// <summary>
        /// Advances the character one level, drawing the hit point, mana and movement gains
        /// from the dice, raising the permanent maximums and granting any skill the class
        /// unlocks at the new level.
        /// </summary>
        public static LevelGain AdvanceLevel(Character character, IRandomSource random)
        {
            if (character == null)
            {
                throw new ArgumentNullException(nameof(character));
            }
            if (random == null)
            {
                throw new ArgumentNullException(nameof(random));
            }

            // Stats are read against a ceiling of 25, the same top score the stat caps allow, so
            // the bonus table index stays in range.
            int constitution = character.CurrentStat(Stat.Constitution, Character.StatCeiling);
            int intelligence = character.CurrentStat(Stat.Intelligence, Character.StatCeiling);
            int wisdom = character.CurrentStat(Stat.Wisdom, Character.StatCeiling);
            int dexterity = character.CurrentStat(Stat.Dexterity, Character.StatCeiling);
            // The result of the class lookup is not checked; the gains below read the profession
            // as returned.
            character.TryGetClass(out ClassInfo profession);

            // Hit point gain is the constitution bonus plus a class roll; the Max keeps the range
            // from inverting when a class lists its maximum below its minimum.
            int health = AttributeBonusTables
                .ConApp[AttributeBonusTables.ClampIndex(constitution)].hitPointBonus
                + random.Range(profession.HpGainMin, Math.Max(profession.HpGainMin, profession.HpGainMax));

            // Mana rolls from 5 up to (2*int + wis) / 5; with intelligence 20 and wisdom 15 that
            // is 5 to 11. The Max keeps the top at least 5 for low stats.
            int mana = random.Range(5, Math.Max(5, (2 * intelligence + wisdom) / 5));
            if (!profession.GainsMana)
            {
                // A class that does not gain mana keeps half the roll, before the floor of two is
                // applied.
                mana /= 2;
            }

            // Movement rolls from 1 up to (con + dex) / 6, so 18 and 18 give 1 to 6; the floor
            // below then lifts every result under six.
            int movement = random.Range(1, Math.Max(1, (constitution + dexterity) / 6));

            // Hit points and mana are floored at two points, movement at six.
            health = Math.Max(2, health);
            mana = Math.Max(2, mana);
            movement = Math.Max(6, movement);

            // Level here is already the new level, because GainExperience increments it before
            // calling in.
            var gain = new LevelGain
            {
                Level = character.Level,
                Health = health,
                Mana = mana,
                Movement = movement,
                Trains = character.Level <= LastTrainLevel ? 1 : 0,
            };

            // From the taper level on, hit point and mana gains are cut down to a single point.
            if (character.Level >= TaperLevel)
            {
                // The taper overrides the floors above, so a high-level gain is exactly one hit
                // point and one mana; movement is not tapered.
                gain.Health = 1;
                gain.Mana = 1;
            }

            Apply(character, gain);
            return gain;
        }

        private static void Apply(Character character, LevelGain gain)
        {
            character.PermHit += gain.Health;
            character.PermMana += gain.Mana;
            character.PermMove += gain.Movement;
            character.Trains += gain.Trains;

            character.MaxHealth += gain.Health;
            character.MaxMana += gain.Mana;
            character.MaxStamina += gain.Movement;
            // The maximums rise before current pools are clamped, so the clamp sees the new
            // ceilings.
            character.ClampPools();

            // Granting runs after the level and maximums are updated, so skills opening at the new
            // level are included.
            SkillGrants.GrantAvailable(character);
        }

        /// <summary>
        /// Adds experience and returns the level gains it bought, in order.
        /// <para>
        /// Experience never falls below the floor of one level's worth, and levels are gained
        /// up to level 70.
        /// </para>
        /// </summary>
        public static IReadOnlyList<LevelGain> GainExperience(Character character, long amount, IRandomSource random)
        {
            if (character == null)
            {
                throw new ArgumentNullException(nameof(character));
            }
            if (random == null)
            {
                throw new ArgumentNullException(nameof(random));
            }

            // Monsters never gain experience.
            if (character.IsNpc)
            {
                return Array.Empty<LevelGain>();
            }

            // A character that may not gain experience gains nothing.
            if (!character.CanGainExperience)
            {
                return Array.Empty<LevelGain>();
            }

            // Each level costs 2500, and experience is never allowed below one level's worth, so a
            // large loss leaves it at 2500 rather than negative.
            const long floor = Character.ExperiencePerLevel;
            character.Experience = Math.Max(floor, character.Experience + amount);

            List<LevelGain> gains = null;
            // The cap of 70 stops the loop even when experience would buy more; the extra
            // experience is kept.
            int cap = Character.MortalMaxLevel;
            // One call can buy several levels; each passes through AdvanceLevel in turn so every
            // gain is rolled separately.
            while (character.Level < cap
                   && character.Experience >= floor * (character.Level + 1))
            {
                character.Level++;
                (gains ?? (gains = new List<LevelGain>())).Add(AdvanceLevel(character, random));
            }

            // Returns a shared empty array when no level was gained, so the list is only allocated
            // when needed.
            return gains ?? (IReadOnlyList<LevelGain>)Array.Empty<LevelGain>();
        }

        /// <summary>The experience a character needs in hand to stand at the given level.</summary>
        public static long ExperienceForLevel(int level)
        {
            // Linear: level 10 needs 25000 in hand.
            return 2500L * level;
        }

        /// <summary>What is still needed to reach the next level; zero for a character that cannot gain experience.</summary>
        public static long ExperienceToNextLevel(Character character)
        {
            if (character == null || !character.CanGainExperience)
            {
                return 0;
            }
            long next = ExperienceForLevel(character.Level + 1);
            // Never negative, even when experience in hand already exceeds the next threshold.
            return Math.Max(0, next - character.Experience);
        }
    }
}
