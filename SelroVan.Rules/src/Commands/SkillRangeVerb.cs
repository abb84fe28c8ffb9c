using System;
using System.Collections.Generic;
using System.Globalization;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Commands
{
    /// <summary>
    /// skillrange [skill]: how far skills reach. Alone it lists the bands with the distance the
    /// game gives each; with a skill or spell name (or the start of one) it tells that one's band.
    /// </summary>
    public static class SkillRangeVerb
    {
        /// <summary>Said for a name no skill or spell answers to.</summary>
        public const string NoSuchSkill = "There is no skill or spell of that name.";
        /// <summary>The distance shown while the game has given the bands none.</summary>
        public const string NotMeasured = "unlimited";

        /// <summary>The lines to tell <paramref name="c"/>.</summary>
        public static List<string> SkillRangeCommand(Character c, string argument)
        {
            var said = new List<string>();
            if (c == null) return said;

            string wanted = (argument ?? "").Trim();
            if (wanted.Length == 0)
            {
                said.Add("Skill ranges:");
                foreach (SkillRange band in Enum.GetValues(typeof(SkillRange)))
                    said.Add(string.Format("{0,-8} {1,-10} {2}", band, Distance(band), WhatReaches(band)));
                said.Add("Type skillrange <skill> for one skill's range.");
                return said;
            }

            SpellInfo? found = SpellTable.Find(wanted);
            if (found == null || found.Value.name == null)
            {
                said.Add(NoSuchSkill);
                return said;
            }

            SkillRange reach = BandOf(found.Value);
            said.Add(string.Format("{0} reaches {1}: {2}", found.Value.name, reach.ToString().ToLowerInvariant(), Distance(reach)));
            return said;
        }

        /// <summary>
        /// The band a skill or spell reaches: a skill is used within melee reach; a spell that
        /// attacks flies as a bolt or a blast, unless it is laid on by touch; every other spell
        /// supports from close by.
        /// </summary>
        public static SkillRange BandOf(SpellInfo skill)
        {
            if (!skill.isSpell) return SkillRange.Engaged;
            bool attacks = skill.target == TargetType.CharOffensive || skill.target == TargetType.ObjCharOff;
            if (!attacks) return SkillRange.Close;
            string name = skill.name ?? "";
            bool byTouch = name.Contains("touch") || name.Contains("grasp");
            return byTouch ? SkillRange.Close : SkillRange.Long;
        }

        /// <summary>The distance the game gives a band, or <see cref="NotMeasured"/> when it gives none.</summary>
        private static string Distance(SkillRange band)
        {
            Func<SkillRange, float> units = SkillRanges.UnitsFor;
            return units == null ? NotMeasured : units(band).ToString("0.#", CultureInfo.InvariantCulture) + " units";
        }

        private static string WhatReaches(SkillRange band)
        {
            switch (band)
            {
                case SkillRange.Engaged: return "skills, within melee reach";
                case SkillRange.Close: return "support spells and the touch spells";
                default: return "bolts and blasts";
            }
        }
    }
}
