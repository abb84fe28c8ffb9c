/*
 * Runs the checks and price sums for trading with a shopkeeper NPC. A caller finds the keeper
 * among nearby characters, reads its Shop through the mob catalog, asks Refusal whether trading
 * may go ahead, then prices the deal with PriceToBuy, PriceToSell or RepairCost. The string
 * constants are the replies these checks return.
 */
using System;
using System.Collections.Generic;
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Items
{
    public static class Shopping
    {
        public const string NotHere = "You can't do that here.";
        public const string ClosedEarly = "Sorry, I am closed. Come back later.";
        public const string ClosedLate = "Sorry, I am closed. Come back tomorrow.";
        public const string CannotSee = "I don't trade with folks I can't see.";
        public const string BuyWhat = "Buy what?";
        public const string SellWhat = "Sell what?";
        public const string RepairWhat = "Repair what?";
        public const string DoesNotHaveIt = "I don't sell that -- try 'list'.";
        public const string YouDoNotHaveIt = "You don't have that.";
        public const string WillNotBuy = "I don't buy that.";
        public const string CannotAfford = "You can't afford it.";
        public const string CannotCarry = "You can't carry that much.";
        public const string NothingForSale = "You can't buy anything here.";
        public const string CannotRepairThat = "I can't repair that.";
        public const string NoRepairsHere = "I can't do repair work here.";
        public const string AlreadyPerfect = "That is already in perfect condition.";

        public const int PerfectCondition = 95;
        public const int RepairedTo = 100;

        /// <summary>
        /// Returns the first NPC, in enumeration order, whose mob template has a shop.
        /// </summary>
        public static Character FindKeeper(IEnumerable<Character> nearby)
        {
            if (nearby == null) return null;

            foreach (Character target in nearby)
            {
                if (target == null || !target.IsNpc) continue;
                if (ShopOf(target) != null) return target;
            }

            return null;
        }

        public static Shop ShopOf(Character keeper)
        {
            if (keeper == null || !keeper.IsNpc) return null;
            MobTemplate template;
            return MobCatalog.TryGet(keeper.MobVnum, out template) ? template.Shop : null;
        }

        /// <summary>
        /// Checks run in the order no shop, too early, too late, unseen shopper. Both hours are
        /// inclusive, so with the defaults of 0 and 23 every hour from 0 through 23 is open. Null
        /// means trading may proceed.
        /// </summary>
        public static string Refusal(Character keeper, Character shopper, int hour)
        {
            Shop shop = ShopOf(keeper);
            if (shop == null) return NotHere;
            if (hour < shop.OpenHour) return ClosedEarly;
            if (hour > shop.CloseHour) return ClosedLate;
            if (!Visibility.CanSee(keeper, shopper)) return CannotSee;
            return null;
        }

        public static long PriceToBuy(Shop shop, Item item)
        {
            if (shop == null || item == null) return 0;
            // Integer math truncates: cost 250 at 120 percent gives 300, and cost 7 at 50 percent
            // gives 3.
            return item.Cost * shop.ProfitBuy / 100;
        }

        public static long PriceToSell(Shop shop, Item item, IEnumerable<Item> keeperStock)
        {
            if (shop == null || item == null) return 0;
            if (!shop.Trades(item.Template.Type)) return 0;

            long offer = item.Cost * shop.ProfitSell / 100;
            // Items flagged SellExtract skip the stock discount entirely.
            if (!Has(item, ItemExtraFlags.SellExtract) && keeperStock != null)
            {
                foreach (Item match in keeperStock)
                {
                    if (match == null || !SameThing(match, item)) continue;
                    // Each matching stock item cuts the offer again, so the discounts compound.
                    // Cost 100 at 100 percent with two plain matches gives 75, then 56; a match
                    // flagged Inventory halves the offer instead.
                    offer = Has(match, ItemExtraFlags.Inventory) ? offer / 2 : offer * 3 / 4;
                }
            }

            return offer;
        }

        private static bool Has(Item item, ItemExtraFlags flag)
        {
            // Flags are read from the template, not from the item instance.
            return (item.Template.ExtraFlags & flag) != 0;
        }

        public static bool SameThing(Item a, Item b)
        {
            // Two items match only if they share a vnum and have an exact, case-sensitive short
            // description.
            return a != null && b != null
                && a.Template.Vnum == b.Template.Vnum
                && string.Equals(a.ShortDescription, b.ShortDescription, StringComparison.Ordinal);
        }

        public static long RepairCost(Item item)
        {
            if (item == null) return 0;
            if (item.Template.Type != ItemType.Weapon
                && item.Template.Type != ItemType.Armor) return 0;
            if (item.Cost <= 0) return 0;
            if (item.Condition >= PerfectCondition) return 0;

            long basic = item.Cost;

            // Worse condition costs more. At cost 360, repair is 90 at condition 0 or below, 60 up
            // to 10, 45 up to 30 and 36 from 31 to 94; condition 95 and above is free.
            if (item.Condition <= 0) return basic / 4;
            if (item.Condition <= 10) return basic / 6;
            if (item.Condition <= 30) return basic / 8;
            return basic / 10;
        }

        public static bool Mendable(Item item)
        {
            // Unlike RepairCost, this ignores condition, so an item at 95 or more counts as
            // mendable yet costs nothing to repair.
            return item != null && item.Cost > 0
                && (item.Template.Type == ItemType.Weapon || item.Template.Type == ItemType.Armor);
        }
    }
}
