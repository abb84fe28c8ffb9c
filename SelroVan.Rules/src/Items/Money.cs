/*
 * Builds coin items from gold and silver amounts and moves money in and out of a character's
 * purse, where one gold equals 100 silver. Create picks one of the five MoneyItems templates by
 * amount and fills its description through Describe. Collect, Spend and Credit change the
 * character's Silver and Gold fields directly.
 */
using System;

namespace SelroVan.Rules.Items
{
    public static class Money
    {
        public const int SilverPerGold = 100;

        public static Item Create(int gold, int silver)
        {
            // Negative or all-zero input is raised so that each amount is at least 1: (0,0)
            // becomes (1,1) and (-5,3) becomes (1,3).
            if (gold < 0 || silver < 0 || (gold == 0 && silver == 0))
            {
                gold = Math.Max(1, gold);
                silver = Math.Max(1, silver);
            }

            if (gold == 0 && silver == 1)
                return Plain(MoneyItems.SilverOneVnum, 1, 0);

            if (gold == 1 && silver == 0)
                return Plain(MoneyItems.GoldOneVnum, 0, 1);

            if (silver == 0)
            {
                Item item = Plain(MoneyItems.GoldSomeVnum, 0, gold);
                if (item == null) return null;
                item.ShortDescriptionOverride = Describe(item.Template.ShortDescription, gold);
                // Weight comes from integer division of the coin count, so 12 gold weighs 2 and 4
                // gold weighs 0.
                item.Weight = gold / 5;
                return item;
            }

            if (gold == 0)
            {
                Item item = Plain(MoneyItems.SilverSomeVnum, silver, 0);
                if (item == null) return null;
                item.ShortDescriptionOverride = Describe(item.Template.ShortDescription, silver);
                item.Weight = silver / 20;
                return item;
            }

            {
                Item item = Plain(MoneyItems.CoinsVnum, silver, gold);
                if (item == null) return null;
                // The mixed template has two placeholders, filled with silver first and gold
                // second.
                item.ShortDescriptionOverride = Describe(item.Template.ShortDescription, silver, gold);
                item.Weight = gold / 5 + silver / 20;
                return item;
            }
        }

        private static Item Plain(int vnum, int silver, int gold)
        {
            Item item = ItemCatalog.Create(vnum);
            if (item == null) return null;
            item.Silver = silver;
            item.Gold = gold;
            return item;
        }

        /// <summary>
        /// Replaces each "%d" from left to right with the next number. Numbers beyond the
        /// placeholders are dropped, and placeholders beyond the numbers stay as written.
        /// </summary>
        public static string Describe(string template, params int[] numbers)
        {
            if (string.IsNullOrEmpty(template)) return "";

            string result = template;
            foreach (int number in numbers)
            {
                int at = result.IndexOf(
                    "%d",
                    System.StringComparison.Ordinal);
                if (at < 0) break;
                result = result.Substring(0, at)
                       + number
                       + result.Substring(at + 2);
            }
            return result;
        }

        public static bool Is(Item item)
        {
            return item != null && item.Template.Type == ItemType.Money;
        }

        public static void Collect(Character taker, Item money)
        {
            if (taker == null || !Is(money)) return;
            // Only the character's totals change; the coin item itself is left for the caller to
            // deal with.
            taker.Silver += money.Silver;
            taker.Gold += money.Gold;
        }

        public static long Purse(Character character)
        {
            return character == null ? 0 : character.Silver + character.Gold * SilverPerGold;
        }

        public static bool Spend(Character character, long silver)
        {
            if (character == null || silver < 0) return false;
            if (Purse(character) < silver) return false;

            if (character.Silver >= silver)
            {
                character.Silver -= silver;
                return true;
            }

            {
                long need = silver - character.Silver;
                character.Silver = 0;
                // Gold is borrowed by ceiling division of the shortfall. With 30 silver and 2
                // gold, spending 150 leaves a need of 120, borrows 2 gold and returns 80 silver as
                // change, matching the purse drop from 230 to 80.
                long goldBorrow = (need + SilverPerGold - 1) / SilverPerGold;
                character.Gold -= goldBorrow;
                character.Silver += goldBorrow * SilverPerGold - need;
            }
            return true;
        }

        public static void Credit(Character character, long silver)
        {
            if (character == null || silver <= 0) return;
            // Credits in the largest units: 250 silver adds 2 gold and 50 silver.
            character.Gold += silver / SilverPerGold;
            character.Silver += silver % SilverPerGold;
        }
    }
}
