/*
 * Holds the fixed table of drinkable liquids and a case-insensitive name index over it. The index
 * is built once from All when the class is first used. Find resolves a name to a row and falls
 * back to water, while Knows reports whether a name is really in the table.
 */
using System;
using System.Collections.Generic;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Items
{
    public static class Liquids
    {
        public const string Water = "water";
        public const int DrunkDivisor = 36;
        public const int FullDivisor = 4;
        public const int ThirstDivisor = 10;
        public const int FoodDivisor = 2;
        public const int FountainServings = 3;

        /// <summary>
        /// Row takes its columns in the order name, colour, proof, full, thirst, food, serving
        /// size; beer, for example, has proof 12, full 1, thirst 8, food 1 and serving size 12.
        /// Find's fallback looks up the "water" row by name, so that name must stay in the table or
        /// the fallback throws KeyNotFoundException.
        /// </summary>
        public static readonly Liquid[] All = new[]
        {
            Row("water",            "clear",         0,   1,  10, 0, 16),
            Row("beer",             "amber",        12,   1,   8, 1, 12),
            Row("red wine",         "burgundy",     30,   1,   8, 1,  5),
            Row("ale",              "brown",        15,   1,   8, 1, 12),
            Row("dark ale",         "dark",         16,   1,   8, 1, 12),
            Row("whisky",           "golden",      120,   1,   5, 0,  2),
            Row("lemonade",         "pink",          0,   1,   9, 2, 12),
            Row("firebreather",     "boiling",     190,   0,   4, 0,  2),
            Row("local specialty",  "clear",       151,   1,   3, 0,  2),
            Row("slime mold juice", "green",         0,   2,  -8, 1,  2),
            Row("milk",             "white",         0,   2,   9, 3, 12),
            Row("tea",              "tan",           0,   1,   8, 0,  6),
            Row("coffee",           "black",         0,   1,   8, 0,  6),
            Row("blood",            "red",           0,   2,  -1, 2,  6),
            Row("salt water",       "clear",         0,   1,  -2, 0,  1),
            Row("coke",             "brown",         0,   2,   9, 2, 12),
            Row("root beer",        "brown",         0,   2,   9, 2, 12),
            Row("elvish wine",      "green",        35,   2,   8, 1,  5),
            Row("white wine",       "golden",       28,   1,   8, 1,  5),
            Row("champagne",        "golden",       32,   1,   8, 1,  5),
            Row("mead",             "honey-colored",34,   2,   8, 2, 12),
            Row("rose wine",        "pink",         26,   1,   8, 1,  5),
            Row("benedictine wine", "burgundy",     40,   1,   8, 1,  5),
            Row("vodka",            "clear",       130,   1,   5, 0,  2),
            Row("cranberry juice",  "red",           0,   1,   9, 2, 12),
            Row("orange juice",     "orange",        0,   2,   9, 3, 12),
            Row("absinthe",         "green",       200,   1,   4, 0,  2),
            Row("brandy",           "golden",       80,   1,   5, 0,  4),
            Row("aquavit",          "clear",       140,   1,   5, 0,  2),
            Row("schnapps",         "clear",        90,   1,   5, 0,  2),
            Row("icewine",          "purple",       50,   2,   6, 1,  5),
            Row("amontillado",      "burgundy",     35,   2,   8, 1,  5),
            Row("sherry",           "red",          38,   2,   7, 1,  5),
            Row("framboise",        "red",          50,   1,   7, 1,  5),
            Row("rum",              "amber",       151,   1,   4, 0,  2),
            Row("cordial",          "clear",       100,   1,   5, 0,  2)
        };

        /// <summary>
        /// Static initializers run in textual order, so this must stay below All; placed above it,
        /// BuildIndex would iterate a null array and the type initializer would fail.
        /// </summary>
        private static readonly Dictionary<string, Liquid> ByName = BuildIndex();

        private static Liquid Row(
            string name,
            string colour,
            int proof,
            int full,
            int thirst,
            int food,
            int serving)
        {
            return new Liquid
            {
                Name = name,
                Colour = colour,
                Proof = proof,
                Full = full,
                Thirst = thirst,
                Food = food,
                ServingSize = serving
            };
        }

        private static Dictionary<string, Liquid> BuildIndex()
        {
            Dictionary<string, Liquid> index =
                new Dictionary<string, Liquid>(StringComparer.OrdinalIgnoreCase);
            // Names are keyed ignoring case; if two rows shared a name, the later row would
            // replace the earlier one in the index.
            foreach (Liquid row in All) index[row.Name] = row;
            return index;
        }

        public static Liquid Find(string name)
        {
            Liquid row;
            // Input is trimmed and matched ignoring case, so " Red Wine " finds the red wine row.
            // Null, blank or unknown names all return water rather than null.
            if (!string.IsNullOrWhiteSpace(name) && ByName.TryGetValue(name.Trim(), out row))
                return row;

            return ByName[Water];
        }

        public static bool Knows(string name)
        {
            // Unlike Find, this returns false for unknown names, so callers can tell a real water
            // entry from the fallback.
            return !string.IsNullOrWhiteSpace(name) && ByName.ContainsKey(name.Trim());
        }
    }
}
