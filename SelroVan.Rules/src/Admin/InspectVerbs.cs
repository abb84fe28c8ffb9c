/*
 * Answers a god's vnum and stat commands by turning catalogue entries, live characters and
 * objects, and rooms into lists of text lines. Vnum and Stat split off the first word with First.
 * A known sub-command passes the rest of the text to one finder, and any other first word makes
 * the whole argument a name to search for. FindMobiles, FindObjects and LookUpSkill give one line
 * per match, or a single refusal line, so their lists are never empty. The Describe methods turn
 * one found thing into a fixed run of lines, and the Names overloads print flag sets by walking
 * the flag tables in table order.
 */
using System.Collections.Generic;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Help;
using SelroVan.Rules.Items;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Admin
{
    /// <summary>
    /// stat and vnum - what a god asks of the world. Queries only; nothing is changed.
    /// </summary>
    public static class InspectVerbs
    {
        /// <summary>
        /// Each finder returns one of these as its only line when the query is empty or nothing
        /// matches.
        /// </summary>
        public const string FindWhom = "Find whom?";
        public const string FindWhat = "Find what?";
        public const string NoMobiles = "No mobiles by that name.";
        public const string NoObjects = "No objects by that name.";
        public const string NoSkill = "No such skill or spell.";
        public const string StatWhom = "Stat whom?";

        public const string NoSuchLocation = "No such location.";
        public const string NothingLikeThat = "Nothing like that in heaven or earth.";

        /// <summary>
        /// With no sub-command it prints the syntax and does nothing.
        /// </summary>
        public static List<string> Vnum(string argument)
        {
            // "obj long sword" gives verb "obj" and rest "long sword". A null or blank argument
            // gives an empty verb, so only the syntax lines come back.
            string verb = First(argument, out string rest);
            if (verb.Length == 0)
                return new List<string>(VnumSyntax);

            // Sub-command words are matched by Is, so "OBJ" or "Mob" work as well.
            if (Is(verb, "obj")) return FindObjects(rest);
            if (Is(verb, "mob") || Is(verb, "char")) return FindMobiles(rest);
            if (Is(verb, "skill") || Is(verb, "spell")) return LookUpSkill(rest);

            // Bare name: mobs first, then objects.
            var lines = FindMobiles(argument);
            // Both searches use the full argument, not rest, because the first word was not a
            // sub-command. If neither matches, the reply is two lines: NoMobiles, then NoObjects.
            lines.AddRange(FindObjects(argument));
            return lines;
        }

        public static List<string> FindMobiles(string argument)
        {
            var lines = new List<string>();
            string query = (argument ?? "").Trim();
            // A blank query stops here with a prompt and never walks the catalogue.
            if (query.Length == 0) { lines.Add(FindWhom); return lines; }

            // The mobile's name, not its short or long description.
            foreach (MobTemplate mob in MobCatalog.All)
                if (mob != null && HelpVerb.IsName(query, mob.Name))
                    lines.Add(Row(mob.Vnum, mob.ShortDescription));

            // This keeps at least one line in the reply, so Vnum can append object lines after it.
            if (lines.Count == 0) lines.Add(NoMobiles);
            return lines;
        }

        public static List<string> FindObjects(string argument)
        {
            var lines = new List<string>();
            string query = (argument ?? "").Trim();
            if (query.Length == 0) { lines.Add(FindWhat); return lines; }

            // The keywords, over the whole item catalogue.
            foreach (ItemTemplate item in ItemCatalog.All)
            {
                // Empty catalogue slots are passed over, as in FindMobiles.
                if (item == null) continue;
                if (HelpVerb.IsName(query, item.Name))
                    lines.Add(Row(item.Vnum, item.ShortDescription));
            }

            if (lines.Count == 0) lines.Add(NoObjects);
            return lines;
        }

        /// <summary>
        /// The skill table by name; "all" lists every skill and spell.
        /// </summary>
        public static List<string> LookUpSkill(string argument)
        {
            var lines = new List<string>();
            string query = (argument ?? "").Trim();
            if (query.Length == 0) { lines.Add(NoSkill); return lines; }

            // This is an exact, case-sensitive match, unlike the sub-command words, so "ALL" is
            // searched for as a skill name instead.
            bool everything = query == "all";
            foreach (SpellInfo info in SpellTable.All)
            {
                // Unnamed table entries are skipped before they reach IndexOf or IsName.
                if (string.IsNullOrEmpty(info.name)) continue;
                if (!everything && !HelpVerb.IsName(query, info.name)) continue;

                // Sn is the index SpellTable.IndexOf gives for the name, right-aligned in three
                // places: index 7 prints as "Sn:   7".
                lines.Add(string.Format(
                    "Sn: {0,3}  Skill/spell: '{1}'",
                    SpellTable.IndexOf(info.name), info.name));
            }

            if (lines.Count == 0) lines.Add(NoSkill);
            return lines;
        }

        public static List<string> Stat(Character actor, string argument,
            IEnumerable<Character> world, IEnumerable<Item> objects)
        {
            string verb = First(argument, out string rest);
            if (verb.Length == 0)
                return new List<string>(StatSyntax);

            // Room gets the actor as well, because with no number it describes the room the actor
            // stands in.
            if (Is(verb, "room")) return StatRoom(actor, rest);
            if (Is(verb, "obj")) return StatObject(rest, objects);
            if (Is(verb, "char") || Is(verb, "mob")) return StatCharacter(rest, world);

            // Bare name: an object first, then a character, then a room number.
            Item item = FindObject(argument, objects);
            if (item != null) return DescribeObject(item);

            // The argument cannot be null here, because a null argument gave an empty verb and
            // returned the syntax above.
            Character who = WorldLocator.Find(argument.Trim(), world);
            if (who != null) return DescribeCharacter(who);

            // A number reaches the room lookup only after the same text has failed as an object
            // name and as a character name.
            if (int.TryParse(argument.Trim(), out int vnum)
                && WorldRooms.TryDescribe(vnum, out RoomData room))
                return DescribeRoom(vnum, room);

            return new List<string> { NothingLikeThat };
        }

        public static List<string> StatCharacter(string argument, IEnumerable<Character> world)
        {
            string query = (argument ?? "").Trim();
            // A blank query is refused before any search of the world.
            if (query.Length == 0) return new List<string> { StatWhom };

            Character who = WorldLocator.Find(query, world);
            if (who != null) return DescribeCharacter(who);

            return new List<string> { "No target found by that name." };
        }

        public static List<string> DescribeCharacter(Character who)
        {
            var lines = new List<string>();
            if (who == null) return lines;

            // The side prints as the kingdom's numeric value, not its name.
            lines.Add($"Name: {who.Name}   Side: {(int)who.Kingdom}");

            // The room number comes from the character's X and Y map cell, and prints as 0 when no
            // room stands there.
            lines.Add($"Vnum: {who.MobVnum}  Race: {who.RaceName}  "
                    + $"Sex: {SexTable.Get(who.Sex)}  "
                    + $"Room: {(WorldRooms.TryRoomAt(who.X, who.Y, out int here) ? here : 0)}");

            // These calls go to the private helper below. The enum is written Rules.Stat because
            // inside this class the bare name Stat means the methods.
            lines.Add("Str: " + Stat(who, Rules.Stat.Strength)
                    + "  Int: " + Stat(who, Rules.Stat.Intelligence)
                    + "  Wis: " + Stat(who, Rules.Stat.Wisdom)
                    + "  Dex: " + Stat(who, Rules.Stat.Dexterity)
                    + "  Con: " + Stat(who, Rules.Stat.Constitution));

            // Trains prints as 0 for NPCs, whatever the field holds.
            lines.Add($"Hp: {who.Health}/{who.EffectiveMaxHealth}  "
                    + $"Mana: {who.Mana}/{who.EffectiveMaxMana}  "
                    + $"Move: {who.Stamina}/{who.MaxStamina}  "
                    + $"Trains: {(who.IsNpc ? 0 : who.Trains)}");

            lines.Add($"Lv: {who.Level}  Class: {(who.IsNpc ? "mobile" : who.ClassName)}  "
                    + $"Align: {who.Alignment}  Gold: {who.Gold}  Silver: {who.Silver}  "
                    + $"Exp: {who.Experience}");

            lines.Add($"Armor: pierce: {who.ArmourAt(ArmorCategory.Pierce)}  "
                    + $"bash: {who.ArmourAt(ArmorCategory.Bash)}  "
                    + $"slash: {who.ArmourAt(ArmorCategory.Slash)}  "
                    + $"magic: {who.ArmourAt(ArmorCategory.Exotic)}");

            lines.Add($"Hit: {who.EffectiveHitRoll}  Dam: {who.EffectiveDamRoll}  "
                    + $"Saves: {who.SavingThrow}  Size: {SizeTable.Get(who.Size)}  "
                    + $"Position: {PositionTable.Get(who.Position).name}  "
                    + $"Wimpy: {who.Wimpy}");

            lines.Add("Fighting: " + (who.Fighting != null ? who.Fighting.Name : "(none)"));

            // Conditions is read by position: 2 is thirst, 3 hunger, 1 full and 0 drunk. Only
            // players get this line.
            if (!who.IsNpc)
                lines.Add($"Thirst: {who.Conditions[2]}  Hunger: {who.Conditions[3]}  "
                        + $"Full: {who.Conditions[1]}  Drunk: {who.Conditions[0]}");

            // The Names overload, and so the flag table, is chosen by the type of the flag set.
            lines.Add("Act: " + Names(who.PlayerFlags));
            lines.Add("Affected by " + Names(who.AffectedBy));
            return lines;
        }

        /// <summary>Base stat, with the current one in brackets.</summary>
        private static string Stat(Character who, Rules.Stat stat)
            => $"{who.BaseStat(stat)}({who.CurrentStat(stat)})";

        public static List<string> StatObject(string argument, IEnumerable<Item> objects)
        {
            string query = (argument ?? "").Trim();
            // A blank query gets NothingLikeThat, not a "whom"-style prompt as StatCharacter
            // gives.
            if (query.Length == 0) return new List<string> { NothingLikeThat };

            Item item = FindObject(query, objects);
            if (item != null) return DescribeObject(item);

            return new List<string> { NothingLikeThat };
        }

        public static List<string> DescribeObject(Item item)
        {
            var lines = new List<string>();
            if (item == null) return lines;

            // Names, short description, wear bits and level come from the template, while weight,
            // cost and condition come from the instance.
            lines.Add("Name(s): " + item.Template.Name);

            lines.Add($"Vnum: {item.Template.Vnum}  Type: {item.Type}  "
                    + $"Resets: {item.Template.Vnum}");

            lines.Add("Short description: " + item.Template.ShortDescription);
            lines.Add("Wear bits: " + Names(item.Template.WearFlags));

            // Effective, not Template - an instance's bits can differ from its template's.
            lines.Add("Extra bits: " + Names(item.EffectiveExtraFlags));

            lines.Add($"Weight: {item.Weight}  Cost: {item.Cost}  Level: {item.Template.Level}  "
                    + $"Condition: {item.Condition}");
            return lines;
        }

        /// <summary>
        /// The actor's own room with no argument, otherwise the room of that number.
        /// </summary>
        public static List<string> StatRoom(Character actor, string argument)
        {
            string arg = (argument ?? "").Trim();
            int vnum;
            if (arg.Length == 0)
            {
                // With no number the room is the actor's own map cell. This fails when there is no
                // actor or no room at its X and Y.
                if (actor == null || !WorldRooms.TryRoomAt(actor.X, actor.Y, out vnum))
                    return new List<string> { NoSuchLocation };
            }
            else if (!int.TryParse(arg, out vnum))
            {
                return new List<string> { NoSuchLocation };
            }

            // A number that parses but names no room gives the same refusal as one that does not
            // parse.
            if (!WorldRooms.TryDescribe(vnum, out RoomData room))
                return new List<string> { NoSuchLocation };

            return DescribeRoom(vnum, room);
        }

        public static List<string> DescribeRoom(int vnum, RoomData room)
        {
            var lines = new List<string>();
            if (room == null) return lines;

            // The success flag is ignored. Whenever area comes back null, the line below prints
            // "(unplaced)".
            WorldRooms.TryAreaOf(vnum, out string area);

            lines.Add("Name: '" + room.Name + "'");
            lines.Add("Area: '" + (area ?? "(unplaced)") + "'");

            lines.Add($"Vnum: {vnum}  Sector: {room.Sector}  "
                    + $"Healing: {room.HealRate}  Mana: {room.ManaRate}");

            lines.Add($"Room flags: {room.RoomFlags}.");
            lines.Add("Description:");
            lines.Add(room.Description);

            // The keywords line appears only when the room has extra descriptions.
            if (room.ExtraDescriptions.Count > 0)
            {
                var keywords = new List<string>();
                foreach (ExtraDescription extra in room.ExtraDescriptions)
                    keywords.Add(extra.Keyword);
                lines.Add("Extra description keywords: '" + string.Join(" ", keywords) + "'.");
            }

            // The door number is the index into Exits. Null exits are skipped without renumbering,
            // so a room with exits only at 0 and 2 prints Door 0 and Door 2.
            for (int d = 0; d < room.Exits.Length; d++)
            {
                ExitData exit = room.Exits[d];
                if (exit == null) continue;

                lines.Add($"Door: {d}  To: {exit.ToVnum}  "
                        + $"Key: {exit.Key}  Keyword: '{exit.Keyword}'");
            }
            return lines;
        }

        private static Item FindObject(string argument, IEnumerable<Item> objects)
        {
            string query = (argument ?? "").Trim();
            // A blank query or a missing object list finds nothing.
            if (query.Length == 0 || objects == null) return null;

            foreach (Item item in objects)
            {
                // Objects are searched in the order given, and the first whose template name
                // matches is returned.
                if (item?.Template == null) continue;
                if (HelpVerb.IsName(query, item.Template.Name))
                    return item;
            }
            return null;
        }

        /// <summary>The names of the set bits, in table order.</summary>
        private static string Names(AffFlags bits)
        {
            var names = new List<string>();
            // An entry is listed only when all of its bits are set. Zero flags are skipped because
            // bits & 0 is always 0 and would list them for every set.
            foreach (AffFlagInfo info in AffFlagTable.All)
                if (info.flag != 0 && (bits & info.flag) == info.flag)
                    names.Add(info.name);
            return Joined(names);
        }

        private static string Names(PlrFlags bits)
        {
            var names = new List<string>();
            // Player flag entries with no value are skipped as well as zero ones.
            foreach (PlrFlagInfo info in PlrFlagTable.All)
                if (info.flag.HasValue && info.flag.Value != 0
                    && (bits & info.flag.Value) == info.flag.Value)
                    names.Add(info.name);
            return Joined(names);
        }

        private static string Names(WearFlags bits)
        {
            var names = new List<string>();
            foreach (WearFlagInfo info in WearFlagTable.All)
                if (info.flag != 0 && (bits & info.flag) == info.flag)
                    names.Add(info.name);
            return Joined(names);
        }

        private static string Names(ItemExtraFlags bits)
        {
            var names = new List<string>();
            foreach (ItemExtraFlagInfo info in ItemExtraFlagTable.All)
                if (info.flag != 0 && (bits & info.flag) == info.flag)
                    names.Add(info.name);
            return Joined(names);
        }

        /// <summary>
        /// An empty set prints as the literal "none".
        /// </summary>
        private static string Joined(List<string> set)
            => set.Count == 0 ? "none" : string.Join(" ", set);

        /// <summary>
        /// The vnum is right-aligned in five places: 42 prints as "[   42]" before the description.
        /// </summary>
        private static string Row(int vnum, string description)
            => string.Format("[{0,5}] {1}", vnum, description);

        // Ordinal, case-insensitive - not the locale.
        private static bool Is(string word, string against)
            => string.Equals(word, against, System.StringComparison.OrdinalIgnoreCase);

        /// <summary>The first word, and everything after it.</summary>
        private static string First(string argument, out string rest)
        {
            string text = (argument ?? "").Trim();
            // Only a space splits the words, so a tab stays inside the first word.
            int gap = text.IndexOf(' ');
            if (gap < 0) { rest = ""; return text; }

            // The rest is trimmed, so "mob   orc" gives rest "orc".
            rest = text.Substring(gap + 1).Trim();
            return text.Substring(0, gap);
        }

        /// <summary>
        /// Vnum and Stat copy these into a new list before returning, so adding to the reply leaves
        /// the shared array unchanged.
        /// </summary>
        public static readonly string[] VnumSyntax = new[]
        {
            "Syntax:",
            "  vnum obj <name>",
            "  vnum mob <name>",
            "  vnum skill <skill or spell>",
        };

        public static readonly string[] StatSyntax = new[]
        {
            "Syntax:",
            "  stat <name>",
            "  stat obj <name>",
            "  stat mob <name>",
            "  stat room <number>",
        };
    }
}
