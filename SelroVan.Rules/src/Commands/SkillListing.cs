using System;
using System.Collections.Generic;
using System.Text;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Commands
{
    /// <summary>
    /// skills and spells: what the character's class learns, by level, with what is held.
    /// Alone they list up to the character's level; "all" lists every level; one number lists
    /// up to that level and two list the levels between them.
    /// </summary>
    public static class SkillListing
    {
        /// <summary>Whether the name is a spell rather than a skill.</summary>
        public static bool IsSpell(string skillName) => SkillLookup.IsSpell(skillName);

        /// <summary>skills [all | [min] max]: the skills, not spells, the class learns.</summary>
        public static List<string> Skills(Character c, string argument) => List(c, argument, false);

        /// <summary>spells [all | [min] max]: the spells the class learns.</summary>
        public static List<string> Spells(Character c, string argument) => List(c, argument, true);

        private static List<string> List(Character c, string argument, bool spells)
        {
            var lines = new List<string>();
            if (c == null) return lines;
            if (!Range(c, argument, out int low, out int high))
            {
                lines.Add("Syntax: " + (spells ? "spells" : "skills") + " [all | [min level] max level]");
                return lines;
            }

            var byLevel = new SortedDictionary<int, List<string>>();
            foreach (string name in ClassSkillLevels.Names)
            {
                if (IsSpell(name) != spells) continue;
                if (!ClassSkillLevels.TryGetLevel(c.ClassName, name, out int level)) continue;
                if (level < low || level > high) continue;
                if (!byLevel.TryGetValue(level, out List<string> names)) byLevel[level] = names = new List<string>();
                names.Add(name);
            }
            if (byLevel.Count == 0)
            {
                lines.Add(spells ? "No spells found." : "No skills found.");
                return lines;
            }

            foreach (KeyValuePair<int, List<string>> level in byLevel)
            {
                level.Value.Sort(StringComparer.Ordinal);
                var line = new StringBuilder(string.Format("Level {0,2}: ", level.Key));
                for (int i = 0; i < level.Value.Count; i++)
                {
                    if (i > 0 && i % 2 == 0)
                    {
                        lines.Add(line.ToString());
                        line.Clear().Append("          ");
                    }
                    string name = level.Value[i];
                    // Not yet reached: n/a in place of the percent.
                    string held = c.Level < level.Key ? "n/a " : string.Format("{0,3}%", c.Skills.Get(name));
                    line.Append(string.Format("{0,-18} {1}      ", name, held));
                }
                lines.Add(line.ToString().TrimEnd());
            }
            return lines;
        }

        private static bool Range(Character c, string argument, out int low, out int high)
        {
            low = 1;
            high = c.Level;
            string[] words = (argument ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return true;
            if (words.Length == 1 && string.Equals(words[0], "all", StringComparison.OrdinalIgnoreCase))
            {
                high = Character.MaxLevel;
                return true;
            }
            if (words.Length == 1 && int.TryParse(words[0], out high)) return true;
            if (words.Length == 2 && int.TryParse(words[0], out low) && int.TryParse(words[1], out high))
                return low <= high;
            return false;
        }
    }
}
