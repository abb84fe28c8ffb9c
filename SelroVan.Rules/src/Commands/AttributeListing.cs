using System.Collections.Generic;

namespace SelroVan.Rules.Commands
{
    /// <summary>
    /// The `attributes' command -- the character's sheet, laid out one string to a line.
    /// </summary>
    public static class AttributeListing
    {
        /// <summary>The order the five stat lines are printed in, and the names given them.</summary>
        public static readonly string[] StatNames =
        {
            "Str", "Int", "Wis", "Dex", "Con",
        };

        /// <summary>Lays the sheet out, one string to a line. Nothing for a missing character.</summary>
        public static List<string> List(Character character)
        {
            var said = new List<string>();
            if (character == null)
                return said;

            AttributeSheet sheet = AttributeSheet.For(character);

            said.Add(string.Format("{0}, level {1} {2} ({3}) of {4}.",
                sheet.Name, sheet.Level, sheet.ClassName, sheet.RaceName, sheet.Kingdom));
            said.Add(string.Format("Health {0}/{1}   Mana {2}/{3}   ",
                         sheet.Health, sheet.MaxHealth, sheet.Mana, sheet.MaxMana)
                     + string.Format("Move {0}/{1}", sheet.Stamina, sheet.MaxStamina));

            // 'Str 18(18)  Int ...' -- base then current
            var stats = new List<string>();
            // Both bounds are checked, so arrays shorter than the name list just print fewer
            // stats.
            for (int stat = 0; stat < StatNames.Length && stat < sheet.BaseStats.Length; stat++)
                stats.Add(string.Format("{0} {1}({2})", StatNames[stat], sheet.BaseStats[stat], sheet.CurrentStats[stat]));

            said.Add(string.Join("  ", stats));
            said.Add("Hitroll " + Signed(sheet.HitRoll) + "   Damroll " + Signed(sheet.DamRoll)
                     + "   " + string.Format("Carrying {0}/{1}", sheet.CarriedWeight, sheet.CarryCapacity));
            said.Add(string.Format("Gold {0}   Silver {1}   Trains {2}   Wimpy {3}",
                sheet.Gold, sheet.Silver, sheet.Trains, sheet.Wimpy));
            said.Add(sheet.ExperienceToLevel.HasValue
                ? string.Format("Experience {0}   Next level in {1}", sheet.Experience, sheet.ExperienceToLevel.Value)
                : string.Format("Experience {0}   Next level in Maxed", sheet.Experience));
            said.Add("--- The war ---");
            said.Add(string.Format("Warpoints {0}   Enemies killed {1}   ", sheet.WarPoints, sheet.EnemiesKilled)
                     + string.Format("Legends killed {0}", sheet.LegendsKilled));
            said.Add(string.Format("Final blows {0}   Killed by players {1}   ", sheet.FinalBlows, sheet.PlayerKilled)
                     + string.Format("Raids {0}", sheet.Raids));

            return said;
        }

        /// <summary>'+6' or '-2' -- a hitroll and a damroll read with their sign.</summary>
        private static string Signed(int value)
        {
            // Zero reads "+0".
            return value < 0 ? value.ToString() : "+" + value.ToString();
        }
    }
}
