using System;
using SelroVan.Rules.Combat;

namespace SelroVan.Rules.Commands
{
    /// <summary>
    /// One bar of the score sheet: what it measures, how full it is, and the figure beside it
    /// against the ceiling that fills it.
    /// </summary>
    public struct ScoreBar
    {
        /// <summary>What the bar measures.</summary>
        public string Label;

        /// <summary>How full the bar is, 0 to 100.</summary>
        public int Percent;

        /// <summary>The figure itself.</summary>
        public int Value;

        /// <summary>The figure that fills the bar.</summary>
        public int Max;

        /// <summary>A bar for <paramref name="value"/> out of <paramref name="max"/>, its fill held to 0-100.</summary>
        public static ScoreBar Of(string label, int value, int max)
        {
            int percent = max <= 0 ? 0 : value * 100 / max;
            return new ScoreBar { Label = label, Percent = Math.Max(0, Math.Min(100, percent)), Value = value, Max = max };
        }
    }

    /// <summary>How well armoured a character is against one kind of harm.</summary>
    public struct ArmourRating
    {
        /// <summary>The kind of harm.</summary>
        public ArmorCategory Category;

        /// <summary>The armour class in words ("well-armored").</summary>
        public string Description;

        /// <summary>How far the armour class stands from unarmoured (0) to almost invulnerable (100).</summary>
        public int Percent;

        /// <summary>The armour class: 100 unarmoured, lower is better.</summary>
        public int ArmourClass;
    }

    /// <summary>
    /// What the character's strategy and equipment mean in a fight right now: the strategy, the
    /// skill with the wielded weapon, the hit and damage bonuses, parry and dodge, and the armour
    /// against each kind of harm. Gathered from the existing rules, computed once.
    /// </summary>
    public struct ScoreSheet
    {
        /// <summary>The hit bonus that fills its bar: the to-hit roll has twenty faces.</summary>
        public const int HitBonusCeiling = 20;

        /// <summary>The armour class that fills an armour bar: "almost invulnerable".</summary>
        public const int BestArmourClass = -100;

        /// <summary>The fighting strategy chosen.</summary>
        public Strategy Strategy;

        /// <summary>The skill with the weapon in the main hand; null when the hand is empty.</summary>
        public ScoreBar? WieldedProficiency;

        /// <summary>The hit bonus against <see cref="HitBonusCeiling"/>.</summary>
        public ScoreBar HitBonus;

        /// <summary>The damage bonus against the best roll of the weapon's own dice.</summary>
        public ScoreBar DamageBonus;

        /// <summary>The parry skill.</summary>
        public ScoreBar Parry;

        /// <summary>The dodge skill.</summary>
        public ScoreBar Dodge;

        /// <summary>One rating a damage category, in <see cref="ArmorCategory"/> order.</summary>
        public ArmourRating[] Armour;

        /// <summary>Gathers the sheet of one character; an empty sheet for none.</summary>
        public static ScoreSheet For(Character c)
        {
            var sheet = new ScoreSheet { Armour = new ArmourRating[0] };
            if (c == null) return sheet;

            sheet.Strategy = c.Strategy;

            WeaponProfile weapon = c.MainHand;
            if (!weapon.IsUnarmed)
            {
                string skill = string.IsNullOrEmpty(weapon.SkillName) ? WeaponProfile.HandToHand : weapon.SkillName;
                sheet.WieldedProficiency = ScoreBar.Of(Capitalise(skill), SkillLookup.Of(c, skill), 100);
            }

            sheet.HitBonus = ScoreBar.Of("Hit bonus", AttackResolver.HitRollOf(c), HitBonusCeiling);
            // A weapon's best roll is all its dice at their top; a bare hand tops out at two
            // thirds of the level, as the unarmed swing rolls.
            int bestRoll = weapon.IsUnarmed ? 2 * c.Level / 3 : weapon.DiceNumber * weapon.DiceSize;
            sheet.DamageBonus = ScoreBar.Of("Damage bonus", AttackResolver.DamRollOf(c), Math.Max(1, bestRoll));

            sheet.Parry = ScoreBar.Of("Parry", SkillLookup.Of(c, "parry"), 100);
            sheet.Dodge = ScoreBar.Of("Dodge", SkillLookup.Of(c, "dodge"), 100);

            Array categories = Enum.GetValues(typeof(ArmorCategory));
            sheet.Armour = new ArmourRating[categories.Length];
            for (int i = 0; i < categories.Length; i++)
            {
                ArmorCategory category = (ArmorCategory)categories.GetValue(i);
                int armourClass = c.ArmourAt(category);
                int percent = (Character.UnarmouredClass - armourClass) * 100 / (Character.UnarmouredClass - BestArmourClass);
                sheet.Armour[i] = new ArmourRating
                {
                    Category = category,
                    Description = ScoreListing.Describe(armourClass),
                    Percent = Math.Max(0, Math.Min(100, percent)),
                    ArmourClass = armourClass,
                };
            }
            return sheet;
        }

        private static string Capitalise(string word)
        {
            return string.IsNullOrEmpty(word) ? word : char.ToUpperInvariant(word[0]) + word.Substring(1);
        }
    }
}
