/*
 * Parses the staff "set" command and writes the chosen field on a character found among the
 * supplied candidates, then returns the lines for the actor. Set takes the first word as a noun
 * and passes the rest to SetChar, SetSide or SetSkill. Each of those takes its own words with
 * FirstWord, finds the target through WorldLocator.Find, and checks the input before writing, so a
 * refusal leaves the character unchanged. Nouns and field names are matched as case-insensitive
 * abbreviations by IsPrefixOf, so the order of the tests decides which field a short abbreviation
 * reaches. Lines meant for anyone other than the actor go into the optional told list.
 */
using System;
using System.Collections.Generic;
using SelroVan.Rules.Commands;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Admin
{
    /// <summary>
    /// The staff "set" command: "set char &lt;name&gt; &lt;field&gt; &lt;value&gt;",
    /// "set skill &lt;name&gt; &lt;spell or skill&gt; &lt;value&gt;" and
    /// "set side &lt;name&gt; &lt;side&gt;". The object and room forms are refused.
    /// </summary>
    public static class SetVerb
    {
        public const string NotHere = "They aren't here.";
        public const string NotOnNpcs = "Not on NPC's.";
        public const string NotOnPcs = "Not on PC's.";
        public const string OnlyOnNpcs = "Only on NPCs.";

        public const string SideChanged = "Your side has been changed.";

        public const string NoRooms =
            "There are no rooms to set. This world is a grid of positions.";
        public const string NoObjects =
            "`set obj` is not built yet -- items have no per-instance fields to write.";

        public const string SideSyntax = "Syntax: set side <name> <side>. Side is 0, 1 or 2.";
        public const string SideNotNumeric = "Side must be numeric. 0, 1 or 2.";
        public const string SideRange = "Side must be 0, 1 or 2.";

        public const string NoSuchSkill = "No such skill or spell.";
        public const string SkillNotNumeric = "Value must be numeric.";
        public const string NoSuchRace = "That is not a valid race.";
        public const string NoSuchPlayerRace = "That is not a valid player race.";
        public const string MobilesHaveNoClass = "Mobiles have no class.";
        public const string HpRange = "Hp range is -10 to 30,000 hit points.";
        public const string ManaRange = "Mana range is 0 to 30,000 mana points.";
        public const string MoveRange = "Move range is 0 to 30,000 move points.";
        public const string TrainRange = "Training session range is 0 to 50 sessions.";
        public const string AlignRange = "Alignment range is -1000 to 1000.";
        public const string MoneyRange = "Amount cannot be negative.";

        // ---- the syntax listings ----

        public static List<string> Syntax() => new List<string>
        {
            "Syntax:",
            "  set char  <name> <field> <value>",
            "  set skill <name> <spell or skill> <value>",
            "  set side  <name> <0 Tier | 1 Kael | 2 Undermountain>",
        };

        public static List<string> CharSyntax() => new List<string>
        {
            "Syntax:",
            "  set char <name> <field> <value>",
            "  Field being one of:",
            "    str int wis dex con sex class level race",
            "    gold silver hp mana move train align",
            "    thirst hunger drunk full",
        };

        public static List<string> SkillSyntax() => new List<string>
        {
            "Syntax:",
            "  set skill <name> <spell or skill> <value>",
            "  set skill <name> all <value>",
            "   (use the name of the skill, not the number)",
        };

        public static string SkillRange => "Value range is 0 to 100.";

        // ---- the ranges ----

        public static string StatRange(Stat stat, int max)
            => $"{stat} range is 3 to {max}.";

        public static string LevelRange => "Level range is 0 to 75.";

        public static string ConditionRange(string field)
            => $"{field} range is -1 to 100.";

        /// <summary>
        /// The first word picks the noun; char, skill and side each have their
        /// own body. told collects the lines meant for another character.
        /// </summary>
        public static List<string> Set(Character actor, string argument,
            IEnumerable<Character> everyone, List<Told> told = null)
        {
            var result = new List<string>();
            // A null actor gets an empty list, not a syntax listing.
            if (actor == null)
                return result;

            // A null argument counts as empty, so it ends at the general syntax listing.
            string rest = (argument ?? "").Trim();
            string noun = FirstWord(ref rest);
            if (noun.Length == 0)
                return Syntax();

            // Each test accepts any leading abbreviation, in this order: "s" reaches side before
            // skill, "sp" fails side and skill and reaches spell, and "m" and "c" both reach
            // SetChar.
            if (IsPrefixOf(noun, "mobile") || IsPrefixOf(noun, "character"))
                return SetChar(actor, rest, everyone, told);
            if (IsPrefixOf(noun, "side"))
                return SetSide(actor, rest, everyone, told);
            if (IsPrefixOf(noun, "skill") || IsPrefixOf(noun, "spell"))
                return SetSkill(actor, rest, everyone);
            // The object and room forms only answer with a fixed refusal and change nothing.
            if (IsPrefixOf(noun, "object"))
                return new List<string> { NoObjects };
            if (IsPrefixOf(noun, "room"))
                return new List<string> { NoRooms };

            return Syntax();
        }

        // ---- set char ----

        private static List<string> SetChar(Character actor, string argument,
            IEnumerable<Character> everyone, List<Told> told)
        {
            // whom and field are single words, but value keeps everything after them with its ends
            // trimmed, so it can hold spaces.
            string rest = argument;
            string whom = FirstWord(ref rest);
            string field = FirstWord(ref rest);
            string value = rest.Trim();
            if (whom.Length == 0 || field.Length == 0 || value.Length == 0)
                return CharSyntax();

            var victim = WorldLocator.Find(whom, everyone);
            if (victim == null)
                return One(NotHere);

            // The value is parsed once for every field; text fields such as sex, class and race
            // read value and ignore number.
            if (!int.TryParse(value, out int number))
                number = -1;   // junk lands in the stat range lines

            // the five trainable stats (str/int/wis/dex/con)
            for (int i = 0; i < Character.StatCount; i++)
            {
                // Stat keywords must match in full, not as abbreviations, so "s" never reaches
                // strength; StatKeyword's empty default can never equal field, which is never
                // empty here.
                var stat = (Stat)i;
                if (!string.Equals(field, StatKeyword(stat),
                    StringComparison.OrdinalIgnoreCase))
                    continue;
                // The upper bound depends on the victim: with a maximum of 25, both "str 26" and
                // "str 2" get "Strength range is 3 to 25." and nothing is written.
                int max = victim.MaxTrainableStat(stat);
                if (number < 3 || number > max)
                    return One(StatRange(stat, max));
                victim.SetBaseStat(stat, number);
                // The reply repeats the typed text, not the parsed number.
                return Done(victim, field, value);
            }

            // Because sex is tested first, "s" means sex, not silver; in the same way "h" reaches
            // hp before hunger, "m" reaches mana before move, and "t" reaches train before thirst.
            if (IsPrefixOf(field, "sex"))
            {
                if (!TryParseSex(value, out var sex))
                    return One("Sex must be male, female or neither.");
                victim.Sex = sex;
                return Done(victim, field, value);
            }

            if (IsPrefixOf(field, "class"))
            {
                // Mobiles are refused before the class name is looked up.
                if (victim.IsNpc)
                    return One(MobilesHaveNoClass);
                if (!ClassTable.TryGet(value, out var cls))
                    return One(PossibleClasses());
                // The table's own spelling of the class is stored and echoed, not the typed text.
                victim.ClassName = cls.Name;
                return Done(victim, field, cls.Name);
            }

            if (IsPrefixOf(field, "level"))
            {
                // Level can be set only on mobiles; a player is refused with NotOnPcs.
                if (!victim.IsNpc)
                    return One(NotOnPcs);
                // Accepts 0 through Character.MaxLevel, both ends included.
                if (number < 0 || number > Character.MaxLevel)
                    return One(LevelRange);
                victim.Level = number;
                return Done(victim, field, value);
            }

            if (IsPrefixOf(field, "gold"))
            {
                // Unparsed text became -1 above, so it is refused here as a negative amount.
                if (number < 0)
                    return One(MoneyRange);
                victim.Gold = number;
                return Done(victim, field, value);
            }
            if (IsPrefixOf(field, "silver"))
            {
                if (number < 0)
                    return One(MoneyRange);
                victim.Silver = number;
                return Done(victim, field, value);
            }

            if (IsPrefixOf(field, "hp"))
            {
                // Accepts -10 through 30000, both ends included.
                if (number < -10 || number > 30000)
                    return One(HpRange);
                // The maximum is written for every character; only players also get the permanent
                // value below.
                victim.MaxHealth = number;
                if (!victim.IsNpc)
                    victim.PermHit = number;   // PC-only; mobs heal to their maximum
                return Done(victim, field, value);
            }

            if (IsPrefixOf(field, "mana"))
            {
                if (number < 0 || number > 30000)
                    return One(ManaRange);
                victim.MaxMana = number;
                // As with hp, the permanent mana value is updated only for players.
                if (!victim.IsNpc)
                    victim.PermMana = number;
                return Done(victim, field, value);
            }

            if (IsPrefixOf(field, "move"))
            {
                if (number < 0 || number > 30000)
                    return One(MoveRange);
                victim.MaxStamina = number;
                if (!victim.IsNpc)
                    victim.PermMove = number;
                return Done(victim, field, value);
            }

            if (IsPrefixOf(field, "train"))
            {
                if (number < 0 || number > 50)
                    return One(TrainRange);
                victim.Trains = number;
                return Done(victim, field, value);
            }

            if (IsPrefixOf(field, "align"))
            {
                // Accepts -1000 through 1000, both ends included.
                if (number < -1000 || number > 1000)
                    return One(AlignRange);
                victim.Alignment = number;
                return Done(victim, field, value);
            }

            // The four conditions share SetCondition, which uses the label for both the range line
            // and the reply.
            if (IsPrefixOf(field, "thirst"))
                return SetCondition(victim, Condition.Thirst, "Thirst", number, value);
            if (IsPrefixOf(field, "drunk"))
                return SetCondition(victim, Condition.Drunk, "Drunk", number, value);
            if (IsPrefixOf(field, "full"))
                return SetCondition(victim, Condition.Full, "Full", number, value);
            if (IsPrefixOf(field, "hunger"))
                return SetCondition(victim, Condition.Hunger, "Hunger", number, value);

            if (IsPrefixOf(field, "race"))
            {
                // only player races can be set, on players and mobiles alike
                var playerRace = RaceTable.TryGetPlayerRace(value, out var raceTrait, out var raceEntry);
                // Both refusals cover the same failure: players get the player-race line and
                // mobiles get the general one.
                if (!playerRace && !victim.IsNpc)
                    return One(NoSuchPlayerRace);
                if (!playerRace)
                    return One(NoSuchRace);
                victim.RaceName = raceTrait.Name;
                // The traits are applied after the new name is written, and the affect cache is
                // recomputed only after that.
                CharacterCreation.ApplyRaceTraits(victim);
                victim.RecomputeAffectCache();
                return Done(victim, field, raceTrait.Name);
            }

            return CharSyntax();
        }

        /// <summary>
        /// One computation for drunk/full/thirst/hunger: mobiles are refused.
        /// </summary>
        private static List<string> SetCondition(Character victim, Condition which,
            string label, int value, string typed)
        {
            // The NPC refusal comes before the range test.
            if (victim.IsNpc)
                return One(NotOnNpcs);
            // Accepts -1 through 100, both ends included.
            if (value < -1 || value > 100)
                return One(ConditionRange(label));
            // Conditions is indexed by the enum's number: Drunk 0, Full 1, Thirst 2, Hunger 3.
            victim.Conditions[(int)which] = value;
            // The label is lowercased for the reply, so "Thirst" prints as "thirst".
            return Done(victim, label.ToLowerInvariant(), typed);
        }

        // ---- set skill ----

        private static List<string> SetSkill(Character actor, string argument,
            IEnumerable<Character> everyone)
        {
            string rest = argument;
            string whom = FirstWord(ref rest);
            string name = FirstWord(ref rest);
            // Unlike set char, the value is a single word, and anything after it is ignored.
            string value = FirstWord(ref rest);
            if (whom.Length == 0 || name.Length == 0 || value.Length == 0)
                return SkillSyntax();

            var victim = WorldLocator.Find(whom, everyone);
            if (victim == null)
                return One(NotHere);
            // Players only; the NPC refusal comes before the skill name or the value is checked.
            if (victim.IsNpc)
                return One(NotOnNpcs);

            bool all = string.Equals(name, "all", StringComparison.OrdinalIgnoreCase);
            // IndexOf returns -1 for an unknown name; "all" skips the lookup and keeps -1 as a
            // marker.
            int spell = all ? -1 : SpellTable.IndexOf(name);
            if (!all && spell == -1)
                return One(NoSuchSkill);

            // The value must parse and lie within 0 to 100, both ends included; "50%" fails to
            // parse.
            if (!int.TryParse(value, out int number))
                return One(SkillNotNumeric);
            if (number < 0 || number > 100)
                return One(SkillRange);

            if (!all)
            {
                // The name that is stored and reported comes from the table, not from the typed
                // text.
                string canonical = SpellTable.All[spell].name;
                victim.Skills.Set(canonical, number);
                return One($"{victim.Name}'s {canonical} is now {number}%.");
            }

            // every slot that has a name
            int count = 0;
            foreach (var entry in SpellTable.All)
            {
                // Slots with no name are skipped and not counted, so count is the number of named
                // entries, each set to the same value.
                if (string.IsNullOrEmpty(entry.name))
                    continue;
                victim.Skills.Set(entry.name, number);
                count++;
            }
            return One($"{victim.Name}'s {count} skills and spells are now {number}%.");
        }

        // ---- set side ----

        private static List<string> SetSide(Character actor, string argument,
            IEnumerable<Character> everyone, List<Told> told)
        {
            string rest = argument;
            string whom = FirstWord(ref rest);
            string side = FirstWord(ref rest);
            // Missing words get the one-line side syntax, not a listing.
            if (whom.Length == 0 || side.Length == 0)
                return One(SideSyntax);

            var victim = WorldLocator.Find(whom, everyone);
            if (victim == null)
                return One(NotHere);
            if (victim.IsNpc)
                return One(NotOnNpcs);
            if (!int.TryParse(side, out int number))
                return One(SideNotNumeric);
            // The upper bound is Undermountain's number, 2, so only 0, 1 and 2 pass, and
            // Kingdom.None (-1) cannot be set.
            if (number < 0 || number > (int)Kingdom.Undermountain)
                return One(SideRange);

            victim.Kingdom = (Kingdom)number;
            // The victim is told through told only when someone else is the target and the caller
            // passed a list; when actors set their own side, the line goes into the result
            // instead.
            if (told != null && victim != actor)
                told.Add(new Told { Who = victim, Line = SideChanged });

            var result = new List<string>();
            if (victim == actor)
                result.Add(SideChanged);
            // The display name in the final line comes from KingdomTable's entry for the new side.
            KingdomTable.TryGet(victim.Kingdom, out var kingdom);
            result.Add($"{victim.Name} is now {kingdom.Name}.");
            return result;
        }

        // ---- small helpers ----

        public struct Told
        {
            /// <summary>
            /// The character who should receive Line; delivering it is left to whoever called Set.
            /// </summary>
            public Character Who;
            public string Line;
        }

        private static string StatKeyword(Stat stat)
        {
            switch (stat)
            {
                case Stat.Strength:     return "str";
                case Stat.Intelligence: return "int";
                case Stat.Wisdom:       return "wis";
                case Stat.Dexterity:    return "dex";
                case Stat.Constitution: return "con";
                default:                return "";
            }
        }

        private static bool TryParseSex(string word, out Sex sex)
        {
            // sex is preset to None so the out value is defined when parsing fails.
            sex = Sex.None;
            // Checked in order, so "m" is male, "f" is female, "n" and "ne" are neither, and "no"
            // is none; Either is never produced.
            if (IsPrefixOf(word, "male")) { sex = Sex.Male; return true; }
            if (IsPrefixOf(word, "female")) { sex = Sex.Female; return true; }
            if (IsPrefixOf(word, "neither") || IsPrefixOf(word, "none"))
            {
                sex = Sex.None;
                return true;
            }
            return false;
        }

        private static string PossibleClasses()
        {
            var names = new List<string>();
            // Lists every class in table order, separated by spaces and ending with a full stop.
            foreach (var cls in ClassTable.All)
                names.Add(cls.Name);
            return "Possible classes are: " + string.Join(" ", names) + ".";
        }

        /// <summary>
        /// Builds "&lt;name&gt;'s &lt;field&gt; is now &lt;value&gt;." as a one-line list.
        /// </summary>
        private static List<string> Done(Character victim, string field, string value)
            => One($"{victim.Name}'s {field} is now {value}.");

        private static List<string> One(string line) => new List<string> { line };

        private static string FirstWord(ref string rest)
        {
            // Leading whitespace is trimmed on each call, so runs of spaces between words are
            // skipped; a null rest becomes empty.
            rest = (rest ?? "").TrimStart();
            if (rest.Length == 0)
                return "";
            // For example, "bob str 18" returns "bob" and leaves "str 18".
            int cut = rest.IndexOf(' ');
            if (cut < 0)
            {
                string whole = rest;
                rest = "";
                return whole;
            }
            string first = rest.Substring(0, cut);
            rest = rest.Substring(cut + 1);
            return first;   // stops at the space only -- tabs pass through
        }

        /// <summary>
        /// Empty text never matches and text longer than the keyword fails, so "sexy" is not "sex",
        /// while "S" matches "sex" because case is ignored.
        /// </summary>
        private static bool IsPrefixOf(string typed, string full)
            => typed.Length > 0 && typed.Length <= full.Length
               && string.Compare(full, 0, typed, 0, typed.Length,
                                 StringComparison.OrdinalIgnoreCase) == 0;
    }
}
