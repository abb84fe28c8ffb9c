using SelroVan.Rules.Flags;
using SelroVan.Rules.Items;
using SelroVan.Rules.Movement;

namespace SelroVan.Rules
{
    /// <summary>
    /// Daylight for a sun-vulnerable character: the burning, and what it does to
    /// what they can do. The clock is in <see cref="WorldClock"/>; this is the one
    /// place that asks the question.
    ///
    /// Everything here sits behind a check for a character who needs it, so it
    /// cannot change how anyone else fights or listens.
    /// </summary>
    public static class Sunweak
    {
        /// <summary>
        /// How much of their skill a burning character keeps: two thirds.
        /// </summary>
        public const int SkillNumerator = 2;
        /// <summary>
        /// Integer arithmetic in Weaken truncates: 50 gives 100 / 3 = 33.
        /// </summary>
        public const int SkillDenominator = 3;

        /// <summary>
        /// The fixed amount taken off a burning character's chance.
        /// </summary>
        public const int CombatPenalty = -20;

        /// <summary>
        /// Returned to the caller to show; this class sends nothing itself.
        /// </summary>
        public const string BurningMessage = "You feel weak in the sunlight..";
        public const string ReliefMessage = "Ahhh... You feel much better in the dark.";

        /// <summary>
        /// Whether this character should be burning now: sun-vulnerable and out
        /// in full daylight, with nothing on to keep the sun off.
        /// </summary>
        public static bool ShouldBurn(Character character, bool outdoors, Sunlight sun)
        {
            // NPCs never burn, whatever their vulnerabilities.
            if (character == null || character.IsNpc)
                return false;
            if ((character.Vulnerable & DamageFlags.Sun) == 0)
                return false;
            // Only full daylight burns; sunrise and sunset do not.
            if (!outdoors || sun != Sunlight.Light)
                return false;
            // Carrying darkness shields an exposed character.
            return !Light.CarriesDarkness(character);
        }

        /// <summary>
        /// Reads the stored flag, not the current conditions; Update is what keeps it in line with
        /// them.
        /// </summary>
        public static bool IsBurning(Character character)
            => character != null && (character.PlayerFlags & PlrFlags.SunWeak) != 0;

        /// <summary>
        /// Starts or stops the burning to match where the character is and the
        /// hour. Returns the sentence to show, or null when nothing changes.
        /// </summary>
        public static string Update(Character character, bool outdoors, Sunlight sun)
        {
            // Checked again here so an NPC's player flags are never written.
            if (character == null || character.IsNpc)
                return null;

            bool burning = ShouldBurn(character, outdoors, sun);
            bool alreadyBurning = IsBurning(character);
            // Returns null on no change, so a message is sent only on the hour the state flips.
            if (burning == alreadyBurning)
                return null;

            if (burning)
            {
                character.PlayerFlags |= PlrFlags.SunWeak;
                return BurningMessage;
            }

            character.PlayerFlags &= ~PlrFlags.SunWeak;
            return ReliefMessage;
        }

        /// <summary>
        /// A skill while burning: two thirds of what it would have been,
        /// and the same if not.
        /// </summary>
        public static int Weaken(Character character, int skill)
            => IsBurning(character) ? skill * SkillNumerator / SkillDenominator : skill;

        /// <summary>
        /// A chance for someone who is burning: the combat penalty applied.
        /// </summary>
        public static int Adjust(Character character, int chance)
            => IsBurning(character) ? chance + CombatPenalty : chance;
    }
}
