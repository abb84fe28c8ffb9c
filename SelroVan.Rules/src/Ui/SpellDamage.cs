using SelroVan.Rules.Combat;

namespace SelroVan.Rules.Ui
{
    /// <summary>
    /// What a spell's damage roll comes to at a given level — its low and
    /// high end, after the soft cap — for writing onto the spell's tooltip.
    /// A spell without a roll here is left out of the readout.
    /// </summary>
    public static class SpellDamage
    {
        /// <summary>
        /// The roll's low end and high end at this level, soft-capped, or
        /// null when the spell has no roll here.
        /// </summary>
        public static (int low, int high)? For(string? skillName, int level)
        {
            // Null both when the name is unknown and when the name or level is invalid.
            var roll = Rolls(skillName, level);
            if (roll == null) return null;

            // The readout prices what the cast deals, so both ends go
            // through the soft cap.
            var (low, high) = roll.Value;
            return (DamageResolver.SoftCapped(low),
                    DamageResolver.SoftCapped(high));
        }

        /// <summary>
        /// The low and high end of the roll, before the soft cap.
        /// </summary>
        private static (int low, int high)? Rolls(string? skillName, int level)
        {
            // A negative level gives no roll, so a negative level is never used in the dice sums
            // below.
            if (string.IsNullOrEmpty(skillName) || level < 0) return null;

            switch (skillName.Trim().ToLowerInvariant())
            {
                // ------------------------------------ table spells
                case "magic missile":
                    return AttackSpells.TableRange(AttackSpells.MagicMissile, level);
                case "chill touch":
                    return AttackSpells.TableRange(AttackSpells.ChillTouch, level);
                case "shocking grasp":
                    return AttackSpells.TableRange(AttackSpells.ShockingGrasp, level);
                case "lightning bolt":
                    return AttackSpells.TableRange(AttackSpells.LightningBolt, level);
                case "burning hands":
                    return AttackSpells.TableRange(AttackSpells.BurningHands, level);
                case "colour spray":
                    return AttackSpells.TableRange(AttackSpells.ColourSpray, level);
                case "fireball":
                    return AttackSpells.TableRange(AttackSpells.Fireball, level);

                // ---------------------------------------- the "level d N" spells
                case "acid blast": return Dice(level, 16);
                // Each Dice(n, s) gives (n, n*s); for example level 10 demonfire reads 10 to 180.
                case "demonfire":  return Dice(level, 18);
                case "smite":      return Dice(level, 16);
                // At level 10 this is 11d8, read as 11 to 88.
                case "flamestrike":return Dice(6 + level / 2, 8);
                // Level 0 gives a size of zero, which Dice turns into (0, 0).
                case "energy drain":return Dice(1, level);

                // -------------------------------------------------- cause spells
                case "cause light":
                    // Both ends shift by the level bonus; at level 9 this is 1d8+3, read as 4 to
                    // 11.
                    return Offset(Dice(1, 8), level / 3);
                case "cause serious":
                    return Offset(Dice(2, 8), level / 2);
                case "cause critical":
                    // Below level 6 the bonus is negative; at level 3 this reads 0 to 21.
                    return Offset(Dice(3, 8), level - 6);

                // -------------------------------------------------- others
                case "tremor":        return Dice(level, 10);
                case "chain lightning":return Dice(level, 6);
                // Levels 0 and 1 give zero dice, so the range reads (0, 0).
                case "call lightning":return Dice(level / 2, 8);

                default:
                    return null;
            }
        }

        /// <summary>
        /// One cast's damage at this level, before the soft cap: anywhere from the roll's low
        /// end to its high end. Null when the spell has no roll here.
        /// </summary>
        public static int? Roll(string? skillName, int level, IRandomSource random)
        {
            var roll = Rolls(skillName, level);
            if (roll == null) return null;
            return random.Range(roll.Value.low, roll.Value.high);
        }

        /// <summary>Whether the spell has a roll the panel can print.</summary>
        public static bool Has(string? skillName, int level) => For(skillName, level) != null;

        /// <summary>
        /// A zero or negative count or size gives (0, 0), not a negative range.
        /// </summary>
        private static (int, int) Dice(int number, int size)
            => number <= 0 || size <= 0 ? (0, 0) : (number, number * size);

        /// <summary>
        /// Both ends of the range moved by the same amount.
        /// </summary>
        private static (int, int) Offset((int low, int high) roll, int by)
            => (roll.low + by, roll.high + by);
    }
}
