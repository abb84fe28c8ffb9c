using SelroVan.Rules.Flags;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Combat
{
    /// <summary>
    /// The saving throw against a spell or a breath: the victim's level against the spell's,
    /// their saving-throw bonus, berserk fury, and their protection from the kind of harm.
    /// </summary>
    public static class SavingThrows
    {
        /// <summary>The save is never surer than this, in percent.</summary>
        public const int Highest = 95;

        /// <summary>Nor less likely than this.</summary>
        public const int Lowest = 5;

        /// <summary>
        /// The chance, in percent, that <paramref name="victim"/> shrugs off a level
        /// <paramref name="level"/> effect of kind <paramref name="kind"/>: 50, plus five for each
        /// level the victim has over it, less two for each point of saving throw (negative is
        /// good), plus half the victim's level while berserk, two more if resistant and two less
        /// if vulnerable; casters save a tenth worse. 100 when the victim is immune.
        /// </summary>
        public static int ChanceFor(int level, Character victim, DamageClass kind)
        {
            if (victim == null) return 0;

            DamageFlags flag = kind.ToDamageFlags();
            if (flag != DamageFlags.None && (victim.Immune & flag) != 0) return 100;

            int save = 50 + (victim.Level - level) * 5 - victim.SavingThrow * 2;
            if (victim.IsAffectedBy(AffFlags.Berserk)) save += victim.Level / 2;

            if (flag != DamageFlags.None)
            {
                if ((victim.Resist & flag) != 0) save += 2;
                else if ((victim.Vulnerable & flag) != 0) save -= 2;
            }

            // Those who live by mana are the worse at shaking it off.
            if (!victim.IsNpc && victim.TryGetClass(out ClassInfo info) && info.GainsMana)
                save = 9 * save / 10;

            return save < Lowest ? Lowest : save > Highest ? Highest : save;
        }

        /// <summary>
        /// Whether <paramref name="victim"/> saves against it. Without a victim or dice there is
        /// nobody to save.
        /// </summary>
        public static bool Saves(int level, Character victim, DamageClass kind, IRandomSource random)
        {
            if (victim == null || random == null) return false;

            int chance = ChanceFor(level, victim, kind);
            // Immunity needs no roll.
            if (chance >= 100) return true;
            return random.Percent() < chance;
        }
    }
}
