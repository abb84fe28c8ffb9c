using SelroVan.Rules.Flags;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Combat
{
    /// <summary>
    /// What a hand swings with: the weapon's class and dice, its damage kind and level, the
    /// skill that trains it and its special flags. A value, so a copy changed and written back
    /// is the only way to change a character's.
    /// </summary>
    public struct WeaponProfile
    {
        /// <summary>The kind of weapon.</summary>
        public WeaponClass WeaponClass;

        /// <summary>How many dice a hit rolls.</summary>
        public int DiceNumber;

        /// <summary>How many faces each die has.</summary>
        public int DiceSize;

        /// <summary>The kind of damage a hit does.</summary>
        public DamageClass DamageType;

        /// <summary>The weapon's level.</summary>
        public int Level;

        /// <summary>The skill the weapon trains and is swung with.</summary>
        public string SkillName;

        /// <summary>The weapon's special flags (flaming, sharp, vorpal...).</summary>
        public WeaponType Special;

        /// <summary>A creature's own claws, fangs or fists, rolled from its dice.</summary>
        public bool IsNaturalAttack;

        /// <summary>The skill an empty hand swings with.</summary>
        public const string HandToHand = "hand to hand";

        /// <summary>An empty hand: no dice, bashing, trained by hand to hand.</summary>
        public static WeaponProfile Unarmed => new WeaponProfile
        {
            WeaponClass = WeaponClass.Exotic,
            DamageType = DamageClass.Bash,
            SkillName = HandToHand,
        };

        /// <summary>Whether the hand holds no weapon: no dice to roll and no natural attack.</summary>
        public bool IsUnarmed => !IsNaturalAttack && (DiceNumber <= 0 || DiceSize <= 0);
    }
}
