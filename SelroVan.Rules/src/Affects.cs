using System;
using System.Collections.Generic;

namespace SelroVan.Rules
{
    /// <summary>
    /// Lifecycle of a character's timed affects: adding, joining, stripping,
    /// removing and ticking them down.
    ///
    /// The recompute is re-derivation, not deltas: the applied totals are reset
    /// and then re-folded through the equipped gear and every remaining affect.
    /// That is why adding an affect and removing it again leaves the character
    /// unchanged, and why stacking the same kind of affect stacks additively.
    /// </summary>
    public static class Affects
    {
        /// <summary>
        /// Wall-clock seconds of one tick of affect duration.
        /// </summary>
        public const float PulseTickSeconds = 35f;

        /// <summary>
        /// Attaches an affect and re-derives the applied totals.
        /// </summary>
        public static void Add(Character character, CharacterAffect affect)
        {
            if (character == null)
            {
                throw new ArgumentNullException(nameof(character));
            }

            if (affect == null)
            {
                throw new ArgumentNullException(nameof(affect));
            }

            character.Affects.Add(affect);
            Recompute(character);
        }

        /// <summary>
        /// A like affect already present is folded in rather than stacked: the
        /// levels average, the modifiers sum, the durations sum (permanent winning),
        /// and the older copy is removed before the joined one is added.
        /// </summary>
        public static void Join(Character character, CharacterAffect affect)
        {
            if (character == null)
            {
                throw new ArgumentNullException(nameof(character));
            }

            if (affect == null)
            {
                throw new ArgumentNullException(nameof(affect));
            }

            // Only the first like affect is joined; if several of the same type were stacked
            // through Add, the rest stay.
            for (int i = 0; i < character.Affects.Count; i++)
            {
                CharacterAffect existing = character.Affects[i];
                if (existing.Type != affect.Type)
                {
                    continue;
                }

                // Integer division: levels 5 and 8 join at level 6.
                affect.Level = (affect.Level + existing.Level) / 2;
                affect.Modifier += existing.Modifier;
                // Permanent wins over any finite duration, since a summed negative would no longer
                // mean permanent.
                affect.TimeRemaining = (existing.IsPermanent || affect.IsPermanent)
                    ? CharacterAffect.Permanent
                    : affect.TimeRemaining + existing.TimeRemaining;

                // The recompute in Add restores the totals after this removal.
                character.Affects.RemoveAt(i);
                break;
            }

            // Add recomputes once, covering both the removal above and the new affect.
            Add(character, affect);
        }

        /// <summary>
        /// Removes every affect carrying the given type. Returns the number removed;
        /// the recompute happens once, when something went.
        /// </summary>
        public static int Strip(Character character, int type)
        {
            if (character == null)
            {
                throw new ArgumentNullException(nameof(character));
            }

            // The predicate matches on type only, so every stacked copy goes at once.
            int removed = character.Affects.RemoveAll(a => a.Type == type);
            if (removed > 0)
            {
                Recompute(character);
            }

            return removed;
        }

        /// <summary>
        /// Whether the character carries an affect of the given type.
        /// </summary>
        public static bool IsAffected(Character character, int type)
        {
            return character != null && character.Affects.Exists(a => a.Type == type);
        }

        /// <summary>Removes one specific affect, if carried.</summary>
        public static bool Remove(Character character, CharacterAffect affect)
        {
            if (character == null)
            {
                throw new ArgumentNullException(nameof(character));
            }

            // A null or unheld affect returns false without a recompute.
            if (!character.Affects.Remove(affect))
            {
                return false;
            }

            Recompute(character);
            return true;
        }

        /// <summary>
        /// Decrements every timed affect and removes the ones that ran out, returning
        /// what was removed so the caller can voice the wear-off lines. Permanent
        /// affects are not touched.
        /// </summary>
        public static IReadOnlyList<CharacterAffect> Tick(Character character, float deltaSeconds)
        {
            if (character == null)
            {
                throw new ArgumentNullException(nameof(character));
            }

            List<CharacterAffect> expired = null;

            // Walks backwards so RemoveAt does not shift affects still to be visited.
            for (int i = character.Affects.Count - 1; i >= 0; i--)
            {
                CharacterAffect affect = character.Affects[i];
                if (affect.IsPermanent)
                {
                    continue;
                }

                // A negative delta lengthens timed affects rather than shortening them.
                affect.TimeRemaining -= deltaSeconds;
                // An affect reaching exactly zero expires on this tick.
                if (affect.TimeRemaining > 0f)
                {
                    continue;
                }

                (expired ??= new List<CharacterAffect>()).Add(affect);
                character.Affects.RemoveAt(i);
            }

            // Nothing expired, so the totals are unchanged and the recompute is skipped; the
            // shared empty array avoids an allocation.
            if (expired == null)
            {
                return Array.Empty<CharacterAffect>();
            }

            Recompute(character);
            return expired;
        }

        /// <summary>
        /// Converts a duration in ticks into wall-clock seconds. A non-positive
        /// duration yields zero.
        /// </summary>
        public static float DurationToSeconds(int ticks)
        {
            // Two ticks give 70 seconds; zero or negative ticks give zero, which Tick treats as
            // already expired rather than permanent.
            return ticks > 0 ? ticks * PulseTickSeconds : 0f;
        }

        /// <summary>
        /// Resets the character's derived totals and re-folds the worn gear and
        /// every affect through them, then refreshes the cached affect flags.
        /// </summary>
        public static void Recompute(Character character)
        {
            if (character == null)
            {
                throw new ArgumentNullException(nameof(character));
            }

            // Every derived total is zeroed before re-folding; skipping one would double it on
            // each recompute.
            for (int i = 0; i < Rules.Character.StatCount; i++)
            {
                character.SetStatModifier((Stat)i, 0);
            }

            character.HitRollFromAffects = 0;
            character.DamRollFromAffects = 0;
            character.MaxHealthFromAffects = 0;
            character.MaxManaFromAffects = 0;
            character.SavingThrow = 0;
            character.ArmourFromAffects = 0;

            // The worn slots first, then the affects.
            for (int i = 0; i < Rules.Character.WearLocationCount; i++)
            {
                Items.Item item = character.WornAt((WearLocation)i);
                if (item == null)
                {
                    continue;
                }

                foreach (Items.ItemModifier modifier in item.Template.Modifiers)
                {
                    ApplyModifier(character, modifier.Location, modifier.Modifier);
                }
            }

            foreach (CharacterAffect affect in character.Affects)
            {
                ApplyModifier(character, affect.Location, affect.Modifier);
            }

            // Runs last so the cached flags reflect the affect list as it now stands.
            character.RecomputeAffectCache();
        }

        /// <summary>
        /// Adds one modifier to the derived total its location names.
        /// </summary>
        private static void ApplyModifier(Character character, ApplyLocation location, int mod)
        {
            switch (location)
            {
                case ApplyLocation.Strength:
                    AddStat(character, Stat.Strength, mod);
                    break;

                case ApplyLocation.Dexterity:
                    AddStat(character, Stat.Dexterity, mod);
                    break;

                case ApplyLocation.Intelligence:
                    AddStat(character, Stat.Intelligence, mod);
                    break;

                case ApplyLocation.Wisdom:
                    AddStat(character, Stat.Wisdom, mod);
                    break;

                case ApplyLocation.Constitution:
                    AddStat(character, Stat.Constitution, mod);
                    break;

                case ApplyLocation.Hit:
                    character.MaxHealthFromAffects += mod;
                    break;

                case ApplyLocation.Mana:
                    character.MaxManaFromAffects += mod;
                    break;

                case ApplyLocation.HitRoll:
                    character.HitRollFromAffects += mod;
                    break;

                case ApplyLocation.DamRoll:
                    character.DamRollFromAffects += mod;
                    break;

                case ApplyLocation.Ac:
                    // A negative modifier lowers every armour category alike, and lower armour
                    // class is better.
                    character.ArmourFromAffects += mod;
                    break;

                // All saving-throw locations fold into one total; which save is meant is not kept.
                case ApplyLocation.Saves:
                case ApplyLocation.SavingRod:
                case ApplyLocation.SavingPetrify:
                case ApplyLocation.SavingBreath:
                case ApplyLocation.SavingSpell:
                    character.SavingThrow += mod;
                    break;

                default:
                    // Sex, class, level, age, height, weight, move, gold and exp are not applied.
                    break;
            }
        }

        private static void AddStat(Character character, Stat stat, int mod)
        {
            // Additive, so two affects of +2 strength give +4.
            character.SetStatModifier(stat, character.StatModifier(stat) + mod);
        }
    }
}
