namespace SelroVan.Rules
{
    using SelroVan.Rules.Flags;

    /// <summary>
    /// Who can see whom, pulled out here so the command layer does not
    /// duplicate it for every target it resolves and every room it prints.
    /// </summary>
    public static class Visibility
    {
        /// <summary>
        /// How far a sighted character sees, in rooms.
        /// </summary>
        public const float SightRadius = 14.0f;

        /// <summary>
        /// <see cref="SightRadius"/> on the network's doubled range.
        /// </summary>
        public const float NetworkRangeForSight = 28.0f;

        /// <summary>How far a blind character, or one in the dark, can still reach by touch.</summary>
        public const float TouchRadius = 1.5f;

        /// <summary>
        /// A character's sight radius in rooms. Blindness, or darkness for a
        /// character who cannot see in it, cuts it to the touch radius.
        /// Darkness is the caller's to say, because the dark is a fact about the
        /// room, not about the character.
        /// </summary>
        public static float SightRadiusOf(Character character, bool inDarkness)
        {
            // A null character sees nothing at all, not even by touch.
            if (character == null)
                return 0.0f;
            // Blindness is checked before darkness, so no dark sight helps a blind character.
            if (character.IsAffectedBy(AffFlags.Blind))
                return TouchRadius;
            if (inDarkness && !CanSeeInTheDark(character))
                return TouchRadius;
            return SightRadius;
        }

        /// <summary>
        /// Whether a character sees in the dark: a player with Holy Light, anyone
        /// with infrared, or anyone vulnerable to the sun.
        /// </summary>
        public static bool CanSeeInTheDark(Character character)
        {
            if (character == null)
                return false;
            // IsNpc comes first because NPCs have no player flags.
            if (!character.IsNpc && character.PlayerFlags.HasFlag(PlrFlags.HolyLight))
                return true;    // mobiles have no player flags
            if (character.IsAffectedBy(AffFlags.Infrared))
                return true;
            // Sun vulnerability doubles as dark sight, so these characters see at night but burn
            // by day.
            return (character.Vulnerable & DamageFlags.Sun) != 0;
        }

        /// <summary>
        /// True for self even when blind; only trust-based invisibility can stop a look beyond
        /// that.
        /// </summary>
        public static bool CanSee(Character looker, Character target)
        {
            if (looker == null || target == null)
                return false;
            if (ReferenceEquals(looker, target))
                return true;

            // Invisibility by trust comes before everything else, Holy Light included.
            if (Trust(looker) < target.InvisLevel)
                return false;

            if (!looker.IsNpc && looker.PlayerFlags.HasFlag(PlrFlags.HolyLight))
                return true;
            // The level bar sits above the blindness test, so such mobiles see even while blind.
            if (looker.IsNpc && looker.Level > Character.MortalMaxLevel)
                return true;
            if (looker.IsAffectedBy(AffFlags.Blind))
                return false;
            if (target.IsAffectedBy(AffFlags.Invisible) && !looker.IsAffectedBy(AffFlags.DetectInvis))
                return false;
            // A hidden target is exposed while fighting, even without DetectHidden.
            if (target.IsAffectedBy(AffFlags.Hide)
                && !looker.IsAffectedBy(AffFlags.DetectHidden)
                && target.Fighting == null)
                return false;
            return true;
        }

        public static bool IsConcealed(Character character)
            => character != null && (character.InvisLevel > 0
                                     || character.IsAffectedBy(AffFlags.Invisible)
                                     || character.IsAffectedBy(AffFlags.Hide));

        /// <summary>
        /// Trust comes from the command interpreter, so invisibility levels depend on the same
        /// trust used there.
        /// </summary>
        public static int Trust(Character character) => Commands.Interpreter.TrustOf(character);
    }
}
