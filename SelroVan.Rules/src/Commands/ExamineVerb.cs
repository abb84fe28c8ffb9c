/*
 * Answers look and examine requests. LookAt first tries a visible character other than the looker,
 * but only when a nearby list is supplied. Otherwise it falls back to the item ItemVerbs.FindHere
 * finds. LookAtCharacter prints the description and a health-band condition line. When a peek roll
 * succeeds, it also lists the target's unworn inventory. Examine calls LookAt without a nearby
 * list, then adds coin counts or container contents depending on item type.
 */
using System;
using System.Collections.Generic;
using SelroVan.Rules.Admin;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Groups;
using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;

namespace SelroVan.Rules.Commands
{
    public static class ExamineVerb
    {
        public const string ExamineWhat = "Examine what?";
        public const string NotHere = "You do not see that here.";
        public const string NoCoins = "Odd...there's no coins in the pile.";
        public const string OneGold = "Wow. One gold coin.";
        public const string OneSilver = "Wow. One silver coin.";
        public const string GoldCoins = "There are {0} gold coins in the pile.";
        public const string SilverCoins = "There are {0} silver coins in the pile.";
        public const string BothCoins = "There are {0} gold and {1} silver coins in the pile.";

        /// <summary>
        /// With no nearby list, or an empty name, the character search is skipped and only items
        /// are considered.
        /// </summary>
        public static List<string> LookAt(Character looker, string argument, IEnumerable<Character> nearby = null, IRandomSource random = null)
        {
            List<string> lines = new List<string>();
            if (looker == null) { return lines; }

            string name = (argument ?? "").Trim();
            if (nearby != null && name.Length > 0)
            {
                List<Character> visibleAnywhere = new List<Character>();
                foreach (Character member in nearby)
                {
                    // The looker and characters it cannot see are excluded before the name match.
                    if (member != null && !ReferenceEquals(member, looker) && Visibility.CanSee(looker, member))
                    {
                        visibleAnywhere.Add(member);
                    }
                }
                Character character = WorldLocator.Find(name, visibleAnywhere);
                // A matching character takes precedence over an item with the same name.
                if (character != null) { return LookAtCharacter(looker, character, random); }
            }

            Item item = ItemVerbs.FindHere(looker, name);
            if (item == null) { lines.Add(NotHere); return lines; }

            lines.Add(ItemListing.Describe(looker, item));
            return lines;
        }

        public static List<string> LookAtCharacter(Character looker, Character target, IRandomSource random = null)
        {
            List<string> lines = new List<string>();
            if (looker == null || target == null) { return lines; }

            // A stored description is split on '\n', the same separator DescriptionVerb uses.
            if (string.IsNullOrEmpty(target.Description))
            {
                lines.Add(Act.Render(NothingSpecial, looker, target, looker));
            }
            else
            {
                lines.AddRange(target.Description.Split('\n'));
            }

            lines.Add(Act.Render(ConditionLine(target), looker, target, looker));

            // A peek needs a random source, a target other than the looker, and a player looker.
            // It then succeeds when the roll is below the looker's peek skill, so a skill of 60
            // succeeds on rolls under 60.
            if (random != null && !ReferenceEquals(target, looker) && !looker.IsNpc
                && random.Percent() < SkillLookup.Of(looker, PeekSkill))
            {
                lines.Add("");
                lines.Add(YouPeek);
                // The skill only gets an improvement check after a successful peek.
                looker.Skills.CheckImprove(PeekSkill, random, 4);

                int shown = 0;
                foreach (Item carried in target.Inventory)
                {
                    // Worn items are skipped. NothingCarried is shown when no unworn item was
                    // listed.
                    if (carried == null || carried.IsWorn) { continue; }
                    lines.Add(ItemListing.Describe(looker, carried));
                    shown++;
                }

                if (shown == 0) { lines.Add(NothingCarried); }
            }

            return lines;
        }

        public const string NothingSpecial = "You see nothing special about $N.";
        public const string PeekSkill = "peek";
        public const string YouPeek = "You peek at the inventory:";
        public const string NothingCarried = "Nothing.";

        public static string ConditionLine(Character target)
        {
            // Integer percentage: 45 of 120 gives 37, which lands in "big nasty wounds". A
            // MaxHealth of zero or less forces -1, and so does negative health, giving the
            // bleeding line.
            int percent = target.MaxHealth > 0 ? target.Health * 100 / target.MaxHealth : -1;

            if (percent >= 100) { return "$N is in excellent condition."; }
            if (percent >= 90) { return "$N has a few scratches."; }
            if (percent >= 75) { return "$N has some small wounds and bruises."; }
            if (percent >= 50) { return "$N has quite a few wounds."; }
            if (percent >= 30) { return "$N has some big nasty wounds and scratches."; }
            if (percent >= 15) { return "$N looks pretty hurt."; }
            if (percent >= 0) { return "$N is in awful condition."; }
            return "$N is bleeding to death.";
        }

        public static List<string> Examine(Character looker, string argument)
        {
            List<string> lines = new List<string>();
            if (looker == null) { return lines; }

            string name = (argument ?? "").Trim();
            if (name.Length == 0) { lines.Add(ExamineWhat); return lines; }

            // Called without a nearby list, so Examine never describes a character. The item
            // lookup is then repeated for the extra detail.
            lines.AddRange(LookAt(looker, name));

            Item item = ItemVerbs.FindHere(looker, name);
            // When nothing matched, LookAt has already added NotHere.
            if (item == null) { return lines; }

            // Item types not listed here get only the description from LookAt.
            switch (item.Type)
            {
                case ItemType.Money:
                    lines.Add(CoinLine(item));
                    break;

                case ItemType.Container:
                case ItemType.DrinkContainer:
                case ItemType.CorpseNpc:
                case ItemType.CorpsePc:
                    lines.AddRange(ItemVerbs.LookIn(looker, name));
                    break;
            }

            return lines;
        }

        /// <summary>
        /// 3 gold and no silver gives "There are 3 gold coins in the pile." 2 gold and 5 silver
        /// gives the combined line, and so does 1 of each.
        /// </summary>
        public static string CoinLine(Item pile)
        {
            long silver = pile.Silver;
            long gold = pile.Gold;

            if (silver == 0)
            {
                if (gold == 0) { return NoCoins; }
                if (gold == 1) { return OneGold; }
                return string.Format(GoldCoins, gold);
            }

            if (gold == 0)
            {
                return silver == 1 ? OneSilver : string.Format(SilverCoins, silver);
            }

            return string.Format(BothCoins, gold, silver);
        }
    }
}
