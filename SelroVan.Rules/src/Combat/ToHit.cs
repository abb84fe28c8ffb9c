namespace SelroVan.Rules.Combat
{
    /// <summary>
    /// The to-hit arithmetic: the attacker's THAC0 (the roll needed to hit armour class 0)
    /// worked from the class's figures at level 0 and level 32, and the victim's armour
    /// reduced to the same scale.
    /// </summary>
    public static class ToHit
    {
        /// <summary>A value that runs from <paramref name="atZero"/> at level 0 to <paramref name="atThirtyTwo"/> at level 32.</summary>
        public static int Interpolate(int level, int atZero, int atThirtyTwo)
        {
            return atZero + level * (atThirtyTwo - atZero) / 32;
        }

        /// <summary>
        /// The armour class a creature of this level has by nature: 100 at level 0 improving to
        /// -100 at level 32, or to 0 against exotic harm.
        /// </summary>
        public static int ArmourClassForLevel(int level, bool exotic)
        {
            return Interpolate(level, 100, exotic ? 0 : -100);
        }

        /// <summary>
        /// The attacker's THAC0 for a swing trained by a skill at <paramref name="skill"/> percent,
        /// hit roll included: the class figures interpolated by level (a monster uses the
        /// warrior's), the good end compressed, the hit roll taken off in proportion to the skill,
        /// and up to five added for an unpractised weapon.
        /// </summary>
        public static int Thac0(Character attacker, int hitRoll, int skill)
        {
            int atZero = 20;
            int atThirtyTwo = -10;
            if (!attacker.IsNpc && attacker.TryGetClass(out Tables.ClassInfo info))
            {
                atZero = info.Thac0AtLevel0;
                atThirtyTwo = info.Thac0AtLevel32;
            }

            int thac0 = Interpolate(attacker.Level, atZero, atThirtyTwo);
            if (thac0 < 0) thac0 /= 2;
            if (thac0 < -5) thac0 = -5 + (thac0 + 5) / 2;

            thac0 -= hitRoll * skill / 100;
            thac0 += 5 * (100 - skill) / 100;
            return thac0;
        }

        /// <summary>
        /// The victim's armour against this kind of harm on the THAC0 scale (tenths, with very
        /// good armour compressed), worse for a victim who cannot see it coming or is not on
        /// their feet.
        /// </summary>
        public static int VictimArmour(Character attacker, Character victim, DamageClass kind)
        {
            int armour = victim.ArmourAt(kind.ToArmorCategory()) / 10;
            if (armour < -15) armour = (armour + 15) / 5 - 15;

            if (!Visibility.CanSee(attacker, victim)) armour -= 4;
            if (victim.Position < Position.Fighting) armour += 4;
            if (victim.Position < Position.Resting) armour += 6;
            return armour;
        }

        /// <summary>
        /// Whether a to-hit roll of 0-19 lands: 0 always misses, 19 always hits, anything else
        /// must reach THAC0 less the victim's armour.
        /// </summary>
        public static bool Lands(int roll, int thac0, int victimArmour)
        {
            if (roll == 0) return false;
            if (roll == 19) return true;
            return roll >= thac0 - victimArmour;
        }
    }
}
