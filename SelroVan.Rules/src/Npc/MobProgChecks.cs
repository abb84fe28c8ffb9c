/*
 * Parses and answers the condition lines of mobile programs. Parse splits a line into a lowercased
 * keyword, an optional $ subject, and then either an operator with an integer or the rest as a
 * bare argument. TryEvaluate resolves the subject against the context and reads the room, the
 * subject's stats, flags and items. Its return says whether the check was answered at all, and its
 * out value says whether it held, so a caller must look at both.
 */
using System;
using System.Collections.Generic;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Items;

namespace SelroVan.Rules.Npc
{
    /// <summary>
    /// The <c>if</c> checks of a mobile program. <see cref="Parse"/> reads one check into its
    /// parts: the keyword, an optional <c>$</c> subject, then either a comparison with a number
    /// or a bare word. <see cref="TryEvaluate"/> answers it against a context; a keyword this
    /// build knows but does not evaluate answers false from TryEvaluate, so the runner can say so.
    /// </summary>
    public static class MobProgChecks
    {
        /// <summary>Every keyword a program may test.</summary>
        private static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.Ordinal)
        {
            "rand", "mobhere", "objhere", "mobexists", "objexists", "people", "players", "mobs",
            "clones", "order", "hour", "ispc", "isnpc", "isgood", "isevil", "isneutral", "isimmort",
            "ischarm", "isfollow", "isactive", "isdelay", "isvisible", "hastarget", "istarget",
            "exists", "affected", "act", "off", "imm", "carries", "wears", "has", "uses", "name",
            "pos", "clan", "race", "class", "objtype", "vnum", "hpcnt", "room", "sex", "level",
            "align", "money", "objval0", "objval1", "objval2", "objval3", "objval4", "grpsize",
        };

        /// <summary>Reads one check. An unknown keyword, or an empty line, is not Known.</summary>
        public static MobProgCheck Parse(string expression)
        {
            // A check left at its defaults is not Known, so an empty or null line comes back
            // unusable.
            var check = new MobProgCheck();
            List<string> words = new List<string>(
                (expression ?? "").Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
            if (words.Count == 0)
            {
                return check;
            }

            // The keyword is lowercased before lookup, so capitals still match; the subject and
            // argument keep their case.
            check.Keyword = words[0].ToLowerInvariant();
            check.Known = Keywords.Contains(check.Keyword);
            int next = 1;
            // Only the second word can be a subject; a $ word later on stays part of the argument.
            if (next < words.Count && words[next].StartsWith("$", StringComparison.Ordinal))
            {
                check.Subject = words[next];
                next++;
            }
            // A comparison needs an operator and a parsable integer after it: "level $n >= 10"
            // gives GreaterOrEqual with 10, and any words after the number are dropped. In "name
            // $n == bob" the operator is followed by a non-number, so the whole "== bob" becomes
            // the argument.
            if (next + 1 < words.Count && TryComparison(words[next], out MobProgComparison comparison)
                && int.TryParse(words[next + 1], out int compared))
            {
                check.Comparison = comparison;
                check.Value = compared;
                return check;
            }
            if (next < words.Count)
            {
                // Everything after the subject forms the argument, joined by single spaces; when
                // it is not a number the value ends up 0, so "level high" compares against 0.
                check.Argument = string.Join(" ", words.GetRange(next, words.Count - next));
                // A bare number is a value as well, as in "rand 50" or "mobhere 3001".
                int.TryParse(check.Argument, out check.Value);
            }
            return check;
        }

        /// <summary>
        /// Answers a parsed check. Returns false, with <paramref name="result"/> false, for a
        /// check that is unknown or not evaluated by this build.
        /// </summary>
        public static bool TryEvaluate(MobProgCheck check, MobProgContext context, out bool result)
        {
            result = false;
            if (!check.Known || context == null)
            {
                return false;
            }

            // The subject is resolved once up front; checks in the first switch handle a null
            // subject themselves.
            Character who = SubjectOf(check.Subject, context);
            switch (check.Keyword)
            {
                // rand ignores any operator and holds when the context's roll is below the value:
                // rand 30 holds on a roll of 29 but not 30.
                case "rand": result = context.RandomPercent < check.Value; return true;
                case "hour": result = Compare(context.Hour, check); return true;
                // These counts leave out the program's own mobile, so with it and three others
                // present "people > 2" holds.
                case "people": result = Compare(Count(context, c => true), check); return true;
                case "players": result = Compare(Count(context, c => !c.IsNpc), check); return true;
                case "mobs": result = Compare(Count(context, c => c.IsNpc), check); return true;
                // mobhere 3001 matches a mobile by vnum; a non-numeric argument matches a word of
                // its name instead.
                case "mobhere": result = Count(context, c => c.IsNpc && Names(c, check)) > 0; return true;
                case "objhere": result = Holds(context.Lying, check); return true;
                case "exists": result = who != null; return true;
                case "isvisible": result = who != null && context.Sees(who); return true;
                case "hastarget": result = context.Mob != null && context.Target != null; return true;
                case "istarget": result = who != null && ReferenceEquals(who, context.Target); return true;
                case "hpcnt":
                    // An absent subject is answered, as false, rather than reported unknown.
                    if (who == null) return true;
                    // Integer percent, rounded down: 45 of 120 health gives 4500 / 120 = 37; a
                    // zero maximum counts as 0.
                    result = Compare(who.MaxHealth > 0 ? who.Health * 100 / who.MaxHealth : 0, check);
                    return true;
            }

            // IsOnSomeone must list exactly the keywords of the next switch; one missing from it
            // would be reported unevaluated rather than false when the subject is absent.
            if (who == null)
            {
                // A check on someone who is not there is simply false.
                return IsOnSomeone(check.Keyword);
            }
            switch (check.Keyword)
            {
                case "ispc": result = !who.IsNpc; return true;
                case "isnpc": result = who.IsNpc; return true;
                case "isgood": result = who.IsGood; return true;
                case "isevil": result = who.IsEvil; return true;
                case "isneutral": result = who.IsNeutral; return true;
                case "isimmort": result = who.Level > Character.MortalMaxLevel; return true;
                case "ischarm": result = who.IsAffectedBy(AffFlags.Charm); return true;
                case "level": result = Compare(who.Level, check); return true;
                case "align": result = Compare(who.Alignment, check); return true;
                // Gold is converted to silver and added, so money compares the total in silver.
                case "money": result = Compare(who.Gold * Money.SilverPerGold + who.Silver, check); return true;
                // Players never match a vnum check, whatever the comparison.
                case "vnum": result = who.IsNpc && Compare(who.MobVnum, check); return true;
                case "name": result = Names(who, check); return true;
                case "sex": result = Compare((int)who.Sex, check); return true;
                // These compare the whole argument as text, trimmed and ignoring case; pos uses
                // the enum member's name.
                case "class": result = Same(who.ClassName, check.Argument); return true;
                case "race": result = Same(who.RaceName, check.Argument); return true;
                case "pos": result = Same(who.Position.ToString(), check.Argument); return true;
                // Each flag word is looked up in its table; a word the table does not know gives
                // no bit, and the check is false.
                case "affected": result = HasBit((long)who.AffectedBy, MobProgFlagTable.Affect, check); return true;
                case "act": result = HasBit((long)who.ActFlags, MobProgFlagTable.Act, check); return true;
                case "off": result = HasBit((long)who.OffenceFlags, MobProgFlagTable.Offence, check); return true;
                case "imm": result = HasBit((long)who.Immune, MobProgFlagTable.Immunity, check); return true;
                case "carries": result = Holds(who.Inventory, check); return true;
                // Worn items are found among the inventory by their worn mark, so carries also
                // sees what is worn.
                case "wears": result = Holds(who.Inventory.FindAll(i => i.IsWorn), check); return true;
            }
            // Known keywords in neither switch, such as clan or objtype, end here unevaluated.
            return false;
        }

        private static bool IsOnSomeone(string keyword)
        {
            switch (keyword)
            {
                case "ispc": case "isnpc": case "isgood": case "isevil": case "isneutral":
                case "isimmort": case "ischarm": case "level": case "align": case "money":
                case "vnum": case "name": case "sex": case "class": case "race": case "pos":
                case "affected": case "act": case "off": case "imm": case "carries": case "wears":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The letter after the $ picks the subject, case-sensitively: $n is the actor, while $N, a
        /// lone $, or an unlisted letter gives null.
        /// </summary>
        private static Character SubjectOf(string subject, MobProgContext context)
        {
            if (string.IsNullOrEmpty(subject) || subject.Length < 2) return null;
            switch (subject[1])
            {
                case 'i': return context.Mob;
                case 'n': return context.Actor;
                case 't': return context.Victim;
                case 'r': return context.Random;
                case 'q': return context.Target;
                default: return null;
            }
        }

        private static bool TryComparison(string word, out MobProgComparison comparison)
        {
            switch (word)
            {
                case "==": comparison = MobProgComparison.Equal; return true;
                case "!=": comparison = MobProgComparison.NotEqual; return true;
                case ">": comparison = MobProgComparison.Greater; return true;
                case ">=": comparison = MobProgComparison.GreaterOrEqual; return true;
                case "<": comparison = MobProgComparison.Less; return true;
                case "<=": comparison = MobProgComparison.LessOrEqual; return true;
                default: comparison = MobProgComparison.None; return false;
            }
        }

        /// <summary>A number against the check's comparison; with none, equality with its value.</summary>
        private static bool Compare(long actual, MobProgCheck check)
        {
            switch (check.Comparison)
            {
                case MobProgComparison.NotEqual: return actual != check.Value;
                case MobProgComparison.Greater: return actual > check.Value;
                case MobProgComparison.GreaterOrEqual: return actual >= check.Value;
                case MobProgComparison.Less: return actual < check.Value;
                case MobProgComparison.LessOrEqual: return actual <= check.Value;
                default: return actual == check.Value;
            }
        }

        /// <summary>
        /// Counts characters in the room that pass the predicate, skipping null entries and the
        /// program's own mobile; no room list counts as zero.
        /// </summary>
        private static int Count(MobProgContext context, Func<Character, bool> counts)
        {
            int count = 0;
            if (context.Here == null) return 0;
            foreach (Character c in context.Here)
                if (c != null && !ReferenceEquals(c, context.Mob) && counts(c)) count++;
            return count;
        }

        /// <summary>A mobile by vnum when the argument is a number, otherwise a name word.</summary>
        private static bool Names(Character who, MobProgCheck check)
        {
            // A nonzero value with no operator means a vnum, which only mobiles match; otherwise
            // any space-separated word of the name must equal the argument, so "guard" matches a
            // mobile named "the city guard".
            if (check.Value != 0 && check.Comparison == MobProgComparison.None)
                return who.IsNpc && who.MobVnum == check.Value;
            return !string.IsNullOrEmpty(check.Argument) && !string.IsNullOrEmpty(who.Name)
                && Array.Exists(who.Name.Split(' '), w => Same(w, check.Argument));
        }

        private static bool Holds(IEnumerable<Item> items, MobProgCheck check)
        {
            if (items == null || string.IsNullOrEmpty(check.Argument)) return false;
            foreach (Item item in items)
            {
                if (item?.Template == null) continue;
                // A nonzero value matches the item's template vnum; otherwise the argument goes to
                // ItemVerbs.Matches. Items without a template are passed over.
                if (check.Value != 0 ? item.Template.Vnum == check.Value : ItemVerbs.Matches(item, check.Argument))
                    return true;
            }
            return false;
        }

        private static bool HasBit(long bits, MobProgFlagTable table, MobProgCheck check)
        {
            // A zero bit from the lookup means the word is unknown, which answers false rather
            // than testing no bits.
            long bit = MobProgFlagWords.Lookup(table, check.Argument);
            return bit != 0 && (bits & bit) != 0;
        }

        private static bool Same(string a, string b)
            => a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
    }
}
