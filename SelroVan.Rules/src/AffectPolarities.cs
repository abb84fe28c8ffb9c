using System;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules
{
    /// <summary>
    /// The polarity of every affect, and the single gate deciding whether one is
    /// shown at all. The spell table is the universe of affects, and a spell's
    /// name and target decide its polarity.
    /// </summary>
    public static class AffectPolarities
    {
        private const string Calm = "calm";

        /// <summary>
        /// Hidden if the spell is a stealth spell, harmful if it is calm or aims at
        /// a foe, helpful otherwise. A type outside the spell table is hidden.
        /// </summary>
        public static AffectPolarity Of(int type)
        {
            // Out-of-range types are hidden rather than thrown on, so a stale or foreign type id
            // never shows.
            if (type < 0 || type >= SpellTable.All.Length)
            {
                return AffectPolarity.Hidden;
            }

            return Of(SpellTable.All[type]);
        }

        /// <summary>The same verdict keyed by the spell's name.</summary>
        public static AffectPolarity Of(string affectName)
        {
            // An unknown name takes the same path as an out-of-range type and is hidden.
            SpellInfo? spell = SpellTable.Find(affectName);
            return spell.HasValue ? Of(spell.Value) : AffectPolarity.Hidden;
        }

        private static AffectPolarity Of(SpellInfo spell)
        {
            // Stealth is checked first, so a stealth spell that aims at a foe is still hidden
            // rather than harmful.
            foreach (string hidden in Stealth)
            {
                if (string.Equals(spell.name, hidden, StringComparison.OrdinalIgnoreCase))
                {
                    return AffectPolarity.Hidden;
                }
            }

            // Calm is harmful by name whatever its target says.
            if (string.Equals(spell.name, Calm, StringComparison.OrdinalIgnoreCase))
            {
                return AffectPolarity.Harmful;
            }

            switch (spell.target)
            {
                case TargetType.CharOffensive:
                case TargetType.ObjCharOff:
                    return AffectPolarity.Harmful;

                default:
                    return AffectPolarity.Helpful;
            }
        }

        /// <summary>
        /// Whether an affect of this type is shown at all.
        /// </summary>
        public static bool IsShown(int type)
        {
            return Of(type) != AffectPolarity.Hidden;
        }

        /// <summary>
        /// The stealth spells, whose affects are hidden.
        /// </summary>
        private static readonly string[] Stealth = { "sneak", "hide", "invisibility", "mass invisibility" };

        /// <summary>
        /// The polarity a stealth affect is displayed with.
        /// </summary>
        public static AffectPolarity StealthPolarity
        {
            get { return AffectPolarity.Helpful; }
        }

        /// <summary>
        /// The polarity an affect of this type is displayed with: stealth affects
        /// show as <see cref="StealthPolarity"/>, every other affect by the generic rule.
        /// </summary>
        public static AffectPolarity ForDisplay(int type)
        {
            // Stealth affects are Hidden under Of, so this branch is what lets them display at
            // all; without it ForDisplay would return Hidden for them.
            if (IsStealth(type))
            {
                return StealthPolarity;
            }

            return Of(type);
        }

        /// <summary>
        /// Matches the stealth list the same way Of does, case-insensitively; out-of-range types
        /// are not stealth.
        /// </summary>
        public static bool IsStealth(int type)
        {
            if (type < 0 || type >= SpellTable.All.Length)
            {
                return false;
            }

            string name = SpellTable.All[type].name;
            foreach (string hidden in Stealth)
            {
                if (string.Equals(name, hidden, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
