using System;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Combat
{
    /// <summary>Whether a character can use a skill, and what a spell costs them.</summary>
    public static class SkillUse
    {
        /// <summary>Whether the character has the skill or spell at all (see <see cref="SkillLookup.Of"/>).</summary>
        public static bool CanUse(Character character, string skillName)
        {
            return SkillLookup.Of(character, skillName) > 0;
        }

        /// <summary>
        /// The mana a spell costs this character: 100 divided by two more than the levels they
        /// stand above the spell's level for their class, never below the spell's own least
        /// cost. Skills cost nothing.
        /// </summary>
        public static int ManaCost(Character character, string skillName)
        {
            SpellInfo? spell = SpellTable.Find(skillName);
            if (character == null || spell == null || !spell.Value.isSpell) return 0;

            int least = spell.Value.minimumMana;
            if (character.IsNpc || !ClassSkillLevels.TryGetLevel(character.ClassName, spell.Value.name, out int level))
                return least;

            int over = 2 + character.Level - level;
            // Below the spell's level the divisor would fall to nothing; the least cost stands.
            if (over <= 0) return Math.Max(least, 100);
            return Math.Max(least, 100 / over);
        }

        /// <summary>Whether a spell is cast on an item the caster carries, which must be named.</summary>
        public static bool NeedsItem(string skillName)
        {
            SpellInfo? spell = SpellTable.Find(skillName);
            return spell != null && spell.Value.target == TargetType.ObjInv;
        }
    }
}
