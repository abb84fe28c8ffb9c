using System;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Combat
{
    /// <summary>How good a character is at a skill, and which names are spells.</summary>
    public static class SkillLookup
    {
        /// <summary>
        /// The character's percentage in a skill or spell (a prefix of its name will do). A
        /// player has what they have learned, once their class has reached the skill's level; a
        /// monster what it was given, or else what its level and nature allow.
        /// </summary>
        public static int Of(Character character, string skillName)
        {
            if (character == null || string.IsNullOrWhiteSpace(skillName)) return 0;

            SpellInfo? spell = SpellTable.Find(skillName);
            string name = spell != null && spell.Value.name != null ? spell.Value.name : skillName.Trim().ToLowerInvariant();

            int learned = character.Skills.Get(name);
            if (character.IsNpc) return learned > 0 ? Math.Min(learned, 100) : NaturalSkill(character, name, spell);

            // A skill the class table knows needs the class to have reached it.
            if (ClassSkillLevels.IsKnownSkill(name)
                && (!ClassSkillLevels.TryGetLevel(character.ClassName, name, out int required) || character.Level < required))
            {
                return 0;
            }

            return Math.Min(learned, 100);
        }

        /// <summary>
        /// A monster's untaught skill: spells, weapons and extra attacks come with level; the
        /// fighting tricks only to a monster whose nature has them.
        /// </summary>
        private static int NaturalSkill(Character monster, string name, SpellInfo? spell)
        {
            int byLevel = Math.Min(100, 40 + 2 * monster.Level);
            if (spell != null && spell.Value.isSpell) return byLevel;

            OffFlags off = monster.OffenceFlags;
            switch (name)
            {
                case "hand to hand":
                case "axe": case "dagger": case "flail": case "mace":
                case "polearm": case "spear": case "sword": case "whip":
                    return byLevel;
                case "second attack":
                    return (monster.ActFlags & (ActFlags.Warrior | ActFlags.Thief)) != 0 ? Math.Min(100, 10 + 3 * monster.Level) : 0;
                case "third attack":
                    return (monster.ActFlags & ActFlags.Warrior) != 0 ? Math.Min(100, 4 * monster.Level - 40) : 0;
                case "dodge": return (off & OffFlags.Dodge) != 0 ? Math.Min(100, 2 * monster.Level) : 0;
                case "parry": return (off & OffFlags.Parry) != 0 ? Math.Min(100, 2 * monster.Level) : 0;
                case "bash": return (off & OffFlags.Bash) != 0 ? Math.Min(100, 10 + 2 * monster.Level) : 0;
                case "kick": return (off & OffFlags.Kick) != 0 ? Math.Min(100, 10 + 2 * monster.Level) : 0;
                case "trip": return (off & OffFlags.Trip) != 0 ? Math.Min(100, 10 + 2 * monster.Level) : 0;
                case "disarm": return (off & OffFlags.Disarm) != 0 ? Math.Min(100, 20 + 3 * monster.Level) : 0;
                case "berserk": return (off & OffFlags.Berserk) != 0 ? Math.Min(100, 3 * monster.Level) : 0;
                case "dirt kicking": return (off & OffFlags.KickDirt) != 0 ? Math.Min(100, 10 + 2 * monster.Level) : 0;
                case "backstab": return (off & OffFlags.Backstab) != 0 ? Math.Min(100, 20 + 2 * monster.Level) : 0;
                case "rescue": return (off & OffFlags.Rescue) != 0 ? Math.Min(100, 40 + monster.Level) : 0;
                default: return 0;
            }
        }

        /// <summary>Whether a name (or a prefix of one) is a spell rather than a skill.</summary>
        public static bool IsSpell(string name)
        {
            SpellInfo? spell = SpellTable.Find(name);
            return spell != null && spell.Value.isSpell;
        }
    }
}
