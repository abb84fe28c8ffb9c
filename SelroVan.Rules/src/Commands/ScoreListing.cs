using System.Collections.Generic;

namespace SelroVan.Rules.Commands
{
    /// <summary>
    /// The `score' command: the <see cref="ScoreSheet"/> laid out one string to a line.
    /// </summary>
    public static class ScoreListing
    {
        /// <summary>Lays the sheet out, one string to a line. Nothing for a missing character.</summary>
        public static List<string> List(Character character)
        {
            var said = new List<string>();
            if (character == null)
                return said;

            ScoreSheet sheet = ScoreSheet.For(character);
            said.Add("Combat strategy: " + sheet.Strategy);
            said.Add("-- Offense --");
            if (sheet.WieldedProficiency.HasValue) said.Add(Line(sheet.WieldedProficiency.Value));
            said.Add(Line(sheet.HitBonus));
            said.Add(Line(sheet.DamageBonus));
            said.Add("-- Defense --");
            said.Add(Line(sheet.Parry));
            said.Add(Line(sheet.Dodge));
            said.Add("-- Armour --");
            foreach (ArmourRating rating in sheet.Armour)
                said.Add(string.Format("{0}: {1} ({2})", NameOf(rating.Category), rating.Description, rating.ArmourClass));
            return said;
        }

        /// <summary>The name of a kind of harm as the sheet prints it.</summary>
        public static string NameOf(ArmorCategory category)
        {
            switch (category)
            {
                case ArmorCategory.Pierce: return "piercing";
                case ArmorCategory.Bash: return "bashing";
                case ArmorCategory.Slash: return "slashing";
                case ArmorCategory.Exotic: return "magic";
                default: return category.ToString().ToLowerInvariant();
            }
        }

        /// <summary>An armour class in words, in steps of twenty from hopeless (above 100) to divine (below -100).</summary>
        public static string Describe(int armourClass)
        {
            if (armourClass >= 101) return "hopelessly vulnerable";
            if (armourClass >= 80) return "defenseless";
            if (armourClass >= 60) return "barely protected";
            if (armourClass >= 40) return "slightly armored";
            if (armourClass >= 20) return "somewhat armored";
            if (armourClass >= 0) return "armored";
            if (armourClass >= -20) return "well-armored";
            if (armourClass >= -40) return "very well-armored";
            if (armourClass >= -60) return "heavily armored";
            if (armourClass >= -80) return "superbly armored";
            if (armourClass >= -100) return "almost invulnerable";
            return "divinely armored";
        }

        /// <summary>"Hit bonus: 6 of 20 (30%)".</summary>
        private static string Line(ScoreBar bar)
        {
            return string.Format("{0}: {1} of {2} ({3}%)", bar.Label, bar.Value, bar.Max, bar.Percent);
        }
    }
}
