using System;
using System.Collections.Generic;
using SelroVan.Rules.Items;

namespace SelroVan.Rules.Commands
{
    /// <summary>
    /// load mob &lt;vnum&gt; / load obj &lt;vnum&gt;: staff make a mobile or an object from its
    /// template. An object is carried, or set down where the loader stands when it is a fixture;
    /// a mobile is handed to the host through <see cref="SpawnIntoWorld"/>.
    /// </summary>
    public static class LoadVerb
    {
        /// <summary>
        /// Set by the server: puts a made mobile into the world beside its loader (the second
        /// argument) and says whether it could. Null when no world runs.
        /// </summary>
        public static Func<Character, Character, bool> SpawnIntoWorld;

        /// <summary>Said for words that name no mob or object vnum.</summary>
        public const string Syntax = "Syntax: load mob <vnum> | load obj <vnum>";
        /// <summary>Said when no world takes the made mobile.</summary>
        public const string NoWorld = "There is no world to load it into.";

        /// <summary>The lines to tell the loader.</summary>
        public static List<string> Load(Character c, string argument, IRandomSource random)
        {
            var said = new List<string>();
            if (c == null) return said;

            string[] words = (argument ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2 || !int.TryParse(words[1], out int vnum))
            {
                said.Add(Syntax);
                return said;
            }

            string kind = words[0].ToLowerInvariant();
            if (kind == "mob" || kind == "char")
            {
                if (!MobCatalog.TryGet(vnum, out MobTemplate template))
                {
                    said.Add("No mob has that vnum.");
                    return said;
                }
                Character mob = MobFactory.Create(template, random);
                mob.X = c.X;
                mob.Y = c.Y;
                Func<Character, Character, bool> spawn = SpawnIntoWorld;
                if (spawn == null || !spawn(mob, c))
                {
                    said.Add(NoWorld);
                    return said;
                }
                said.Add("You have created " + mob.Name + "!");
                return said;
            }
            if (kind == "obj")
            {
                if (!ItemCatalog.TryGet(vnum, out ItemTemplate _))
                {
                    said.Add("No object has that vnum.");
                    return said;
                }
                Item item = ItemCatalog.Create(vnum);
                if (Fixtures.Blocks(item)) Ground.Put(item, c.X, c.Y);
                else c.Inventory.Add(item);
                said.Add("You have created " + item.ShortDescription + "!");
                return said;
            }
            said.Add(Syntax);
            return said;
        }
    }
}
