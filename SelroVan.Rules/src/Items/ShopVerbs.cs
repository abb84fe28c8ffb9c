/*
 * Runs the shop commands against a keeper found among nearby characters. Every verb first finds
 * and vets the keeper through Keeper, which writes its own refusal into the reply list, and then
 * finds the item by keyword or by a numeric handle. Buying and selling go through BuyFrom and
 * SellTo, which price the item through Shopping, let Haggling adjust the figure, check purses and
 * carrying, and only then move money and goods. Value quotes a selling price without moving
 * anything, and Repair mends carried or worn gear for a fee. Each verb returns the lines the
 * shopper is told, in order.
 */
using System.Collections.Generic;
using SelroVan.Rules.Commands;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Progression;

namespace SelroVan.Rules.Items
{
    /// <summary>
    /// The shopping verbs -- <c>list</c>, <c>buy</c>, <c>sell</c>, <c>value</c> and <c>repair</c> --
    /// gathered into one place, because they are one system.
    /// </summary>
    public static class ShopVerbs
    {
        /// <summary>
        /// The keeper doing the serving, or <c>null</c> when there is no-one taking trade here (the
        /// reason is already added to <paramref name="said"/>).
        /// </summary>
        private static Character Keeper(Character shopper, IEnumerable<Character> nearby, int hour,
            List<string> said)
        {
            Character keeper = Shopping.FindKeeper(nearby);
            if (keeper == null)
            {
                said.Add("You can't do that here.");
                return null;
            }

            // A non-null refusal is quoted as the keeper speaking. Callers return said unchanged
            // when this gives null, so that refusal is the only line the shopper gets.
            string refusal = Shopping.Refusal(keeper, shopper, hour);
            if (refusal != null)
            {
                said.Add(keeper.Name + " tells you '" + refusal + "'");
                return null;
            }

            return keeper;
        }

        public static List<string> List(Character shopper, IEnumerable<Character> nearby, int hour)
        {
            var said = new List<string>();
            Character keeper = Keeper(shopper, nearby, hour, said);
            if (keeper == null)
                return said;

            Shop shop = Shopping.ShopOf(keeper);
            var shown = new List<Item>();
            var count = new List<int>();
            foreach (Item item in keeper.Inventory)
            {
                // Worn items are skipped here and in InStock, so nothing the keeper is wearing is
                // ever listed or sold.
                if (item == null || item.IsWorn)
                    continue;

                // stack identical goods with a count beside them
                int match = -1;
                // Each item joins the first row that SameThing matches, so rows keep the order in
                // which their first item appears; three matching items make one row with a count
                // of 3.
                for (int i = 0; i < shown.Count; i++)
                {
                    if (Shopping.SameThing(shown[i], item))
                    {
                        match = i;
                        break;
                    }
                }

                if (match >= 0)
                    count[match]++;
                else
                {
                    shown.Add(item);
                    count.Add(1);
                }
            }

            if (shown.Count == 0)
            {
                said.Add("You can't buy anything here.");
                return said;
            }

            said.Add("[Lv Price Qty] Item");
            for (int i = 0; i < shown.Count; i++)
            {
                Item item = shown[i];
                // An Inventory-flagged item is an endless supply, so its quantity column shows '--
                // ' rather than a count; three characters wide, it lines up with the counts padded
                // to 3.
                bool infinite = (item.Template.ExtraFlags & ItemExtraFlags.Inventory) != 0;
                said.Add(string.Format("[{0,2} {1,5} {2}] {3}",
                    item.Level,
                    Shopping.PriceToBuy(shop, item),
                    infinite ? "-- " : count[i].ToString().PadLeft(3),
                    item.ShortDescription));
            }

            return said;
        }

        public static List<string> Buy(Character shopper, string argument, IEnumerable<Character> nearby,
            int hour, IRandomSource random = null, ICollection<SkillLearned> learned = null)
        {
            var said = new List<string>();
            // The argument is checked before the keeper, so an empty buy gets 'Buy what?' even
            // where no shop stands.
            if (string.IsNullOrWhiteSpace(argument))
            {
                said.Add("Buy what?");
                return said;
            }

            Character keeper = Keeper(shopper, nearby, hour, said);
            if (keeper == null)
                return said;

            Item stock = InStock(keeper, argument);
            if (stock == null)
            {
                said.Add(keeper.Name + " tells you 'I don't sell that -- try 'list'.'");
                return said;
            }

            return BuyFrom(shopper, keeper, stock, random, learned, said);
        }

        /// <summary>
        /// buy by the <see cref="ShopRow.Handle"/> of a row of the keeper's list (see
        /// <see cref="ShopListing.Find"/>), from <paramref name="keeper"/> when the shopper is
        /// trading with one, otherwise from whoever keeps shop among <paramref name="nearby"/>.
        /// </summary>
        public static List<string> Buy(Character shopper, int handle, IEnumerable<Character> nearby,
            int hour, IRandomSource random, ICollection<SkillLearned> learned, Character keeper)
        {
            var said = new List<string>();
            // A keeper the shopper is already trading with is the only one tried. She is wrapped
            // as a one-element array so that the same refusal and hour checks in Keeper apply to
            // her.
            Character serving = Keeper(shopper, keeper != null ? new[] { keeper } : nearby, hour, said);
            if (serving == null)
                return said;

            // The handle is resolved through ShopListing against the serving keeper, so it has to
            // come from that keeper's own listing rows.
            Item stock = ShopListing.Find(serving, handle);
            if (stock == null)
            {
                said.Add(serving.Name + " tells you 'I don't sell that -- try 'list'.'");
                return said;
            }

            return BuyFrom(shopper, serving, stock, random, learned, said);
        }

        /// <summary>The keeper sells <paramref name="stock"/> to the shopper, haggled, paid and carried.</summary>
        private static List<string> BuyFrom(Character shopper, Character keeper, Item stock,
            IRandomSource random, ICollection<SkillLearned> learned, List<string> said)
        {
            Shop shop = Shopping.ShopOf(keeper);
            long price = Shopping.PriceToBuy(shop, stock);
            // From here on, the haggled figure replaces the list price for every check and
            // payment.
            HaggleResult haggle = Haggling.OnBuy(shopper, stock, price, random, learned);
            price = haggle.Price;

            // This check comes before any item is created or any money spent, so an unaffordable
            // buy leaves the purse and both inventories as they were.
            if (Money.Purse(shopper) < price)
            {
                said.Add(keeper.Name + " tells you 'You can't afford it.'");
                return said;
            }

            // an infinite supplier keeps hers; everything else changes hands
            bool infinite = (stock.Template.ExtraFlags & ItemExtraFlags.Inventory) != 0;
            // For an endless supply, a fresh item is built from the template's vnum and the listed
            // one stays in stock; a null from the catalogue is reported as not for sale.
            Item bought = infinite ? ItemCatalog.Create(stock.Template.Vnum) : stock;
            if (bought == null)
            {
                said.Add(keeper.Name + " tells you 'I don't sell that -- try 'list'.'");
                return said;
            }

            // Carrying is checked before Spend, so a shopper who cannot carry the item keeps her
            // money.
            if (!Carrying.CanCarry(shopper, bought))
            {
                said.Add(keeper.Name + " tells you 'You can't carry that much.'");
                return said;
            }

            // Spend is checked even after the purse test; a false result stops the sale before the
            // keeper is credited or any item moves.
            if (!Money.Spend(shopper, price))
            {
                said.Add(keeper.Name + " tells you 'You can't afford it.'");
                return said;
            }

            // A freshly created copy takes the stocked item's cost; for the stocked item itself
            // this assigns its own value.
            bought.Cost = stock.Cost;
            if (!infinite)
                keeper.Inventory.Remove(stock);

            // The stocked item has already left the keeper's inventory when the shopper takes it,
            // so the two never hold it at once.
            Carrying.TryTake(shopper, bought);
            Money.Credit(keeper, price);

            // Any haggling remark comes before the line confirming the purchase.
            if (haggle.Said != null)
                said.Add(haggle.Said);
            said.Add("You buy " + bought.ShortDescription + " for " + Coins(price) + ".");
            return said;
        }

        public static List<string> Sell(Character shopper, string argument, IEnumerable<Character> nearby,
            int hour, IRandomSource random = null, ICollection<SkillLearned> learned = null)
        {
            var said = new List<string>();
            if (string.IsNullOrWhiteSpace(argument))
            {
                said.Add("Sell what?");
                return said;
            }

            Character keeper = Keeper(shopper, nearby, hour, said);
            if (keeper == null)
                return said;

            Item item = Carried(shopper, argument);
            if (item == null)
            {
                said.Add("You don't have that.");
                return said;
            }

            return SellTo(shopper, keeper, item, random, learned, said);
        }

        /// <summary>
        /// sell the carried, unworn item whose instance id is <paramref name="handle"/> (the
        /// handle of the shopper's inventory row), to <paramref name="keeper"/> when the shopper is
        /// trading with one, otherwise to whoever keeps shop among <paramref name="nearby"/>.
        /// </summary>
        public static List<string> Sell(Character shopper, int handle, IEnumerable<Character> nearby,
            int hour, IRandomSource random, ICollection<SkillLearned> learned, Character keeper)
        {
            var said = new List<string>();
            // The keeper is chosen as in the handle overload of Buy: the keeper being traded with
            // if there is one, otherwise whoever keeps shop nearby.
            Character serving = Keeper(shopper, keeper != null ? new[] { keeper } : nearby, hour, said);
            if (serving == null)
                return said;

            Item item = null;
            foreach (Item carried in shopper.Inventory)
            {
                // A handle of 0 never matches, and worn items are skipped; the first carried item
                // whose InstanceId equals the handle is sold.
                if (carried != null && !carried.IsWorn && handle != 0 && carried.InstanceId == handle)
                {
                    item = carried;
                    break;
                }
            }
            if (item == null)
            {
                said.Add("You don't have that.");
                return said;
            }

            return SellTo(shopper, serving, item, random, learned, said);
        }

        /// <summary>The shopper sells <paramref name="item"/> to the keeper, haggled and paid.</summary>
        private static List<string> SellTo(Character shopper, Character keeper, Item item,
            IRandomSource random, ICollection<SkillLearned> learned, List<string> said)
        {
            Shop shop = Shopping.ShopOf(keeper);
            // The keeper's current inventory is passed in with the item; a price of zero or less
            // means she will not take it at all.
            long price = Shopping.PriceToSell(shop, item, keeper.Inventory);
            if (price <= 0)
            {
                said.Add(keeper.Name + " tells you 'I don't buy that.'");
                return said;
            }

            // Haggling is given the selling price, what this shop would charge for the same item,
            // and the keeper's purse, and it returns the price actually paid.
            HaggleResult haggle = Haggling.OnSell(shopper, item, price, Shopping.PriceToBuy(shop, item),
                Money.Purse(keeper), random, learned);
            price = haggle.Price;

            // The keeper's purse is tested against the haggled price, not the first quote.
            if (Money.Purse(keeper) < price)
            {
                said.Add(keeper.Name + " tells you 'You can't afford it.'");
                return said;
            }

            // Money goes from keeper to shopper, and the item leaves the shopper's inventory,
            // before any reply line is built.
            Money.Spend(keeper, price);
            Money.Credit(shopper, price);
            shopper.Inventory.Remove(item);

            if (haggle.Said != null)
                said.Add(haggle.Said);
            // The sale line is added before the SellExtract test, so the shopper hears it either
            // way; an extracted item is paid for but ends up in neither inventory.
            said.Add("You sell " + item.ShortDescription + " for " + Coins(price) + ".");

            // some things are taken for the records, not stocked
            if ((item.Template.ExtraFlags & ItemExtraFlags.SellExtract) != 0)
                return said;

            Carrying.TryTake(keeper, item);
            return said;
        }

        public static List<string> Value(Character shopper, string argument, IEnumerable<Character> nearby,
            int hour)
        {
            var said = new List<string>();
            // Value uses the same keeper, keyword lookup and selling price as Sell, but it skips
            // haggling and moves nothing, so its quote is the figure before haggling.
            if (string.IsNullOrWhiteSpace(argument))
            {
                said.Add("Sell what?");
                return said;
            }

            Character keeper = Keeper(shopper, nearby, hour, said);
            if (keeper == null)
                return said;

            Item item = Carried(shopper, argument);
            if (item == null)
            {
                said.Add("You don't have that.");
                return said;
            }

            long price = Shopping.PriceToSell(Shopping.ShopOf(keeper), item, keeper.Inventory);
            said.Add(price <= 0
                ? keeper.Name + " tells you 'I don't buy that.'"
                : keeper.Name + " tells you 'I'll give you " + Coins(price) + " for " + item.ShortDescription + ".'");
            return said;
        }

        public static List<string> Repair(Character shopper, string argument, IEnumerable<Character> nearby,
            int hour, IRandomSource random = null, ICollection<SkillLearned> learned = null)
        {
            var said = new List<string>();
            if (string.IsNullOrWhiteSpace(argument))
            {
                said.Add("Repair what?");
                return said;
            }

            Character keeper = Keeper(shopper, nearby, hour, said);
            if (keeper == null)
                return said;

            // The shop's repair flag is tested before the item is looked up, so a shop that does
            // no repairs refuses every argument.
            if (!Shopping.ShopOf(keeper).Repairs)
            {
                said.Add(keeper.Name + " tells you 'I can't do repair work here.'");
                return said;
            }

            // Carried items are searched first, so when a carried item and a worn one both match
            // the keyword, the carried one is repaired.
            Item item = Carried(shopper, argument) ?? Worn(shopper, argument);
            if (item == null)
            {
                said.Add("You don't have that.");
                return said;
            }

            if (!Shopping.Mendable(item))
            {
                said.Add(keeper.Name + " tells you 'I can't repair that.'");
                return said;
            }

            // An item at or above PerfectCondition is refused before any cost is worked out or
            // haggled.
            if (item.Condition >= Shopping.PerfectCondition)
            {
                said.Add(keeper.Name + " tells you 'That is already in perfect condition.'");
                return said;
            }

            // The cost is haggled before the purse check, and the purse is compared with the
            // haggled figure.
            long cost = Shopping.RepairCost(item);
            HaggleResult haggle = Haggling.OnRepair(shopper, cost, random, learned);
            cost = haggle.Price;

            if (Money.Purse(shopper) < cost)
            {
                said.Add(keeper.Name + " tells you 'That will cost " + Coins(cost) + ", which you do not have.'");
                return said;
            }

            Money.Spend(shopper, cost);
            Money.Credit(keeper, cost);
            // Condition is set to RepairedTo outright, whatever it was, rather than raised by some
            // amount.
            item.Condition = Shopping.RepairedTo;

            if (haggle.Said != null)
                said.Add(haggle.Said);
            said.Add("You have " + item.ShortDescription + " repaired for " + Coins(cost) + ".");
            return said;
        }

        /// <summary>An item the keeper has in stock that the shopper means, matched by keyword.</summary>
        private static Item InStock(Character keeper, string argument)
        {
            // The first unworn item in the keeper's inventory that matches the keyword wins, in
            // inventory order.
            foreach (Item item in keeper.Inventory)
            {
                if (item != null && !item.IsWorn && ItemVerbs.Matches(item, argument))
                    return item;
            }

            return null;
        }

        /// <summary>An item the shopper is carrying that she means, matched by keyword.</summary>
        private static Item Carried(Character shopper, string argument)
        {
            foreach (Item item in shopper.Inventory)
            {
                if (item != null && !item.IsWorn && ItemVerbs.Matches(item, argument))
                    return item;
            }

            return null;
        }

        /// <summary>Something the shopper is wearing that she means -- for repair, which mends worn gear.</summary>
        private static Item Worn(Character shopper, string argument)
        {
            // Each index below Carrying.MaxWear is cast to a WearLocation, and the first match in
            // slot order is returned.
            for (int i = 0; i < Carrying.MaxWear; i++)
            {
                Item item = shopper.WornAt((WearLocation)i);
                if (item != null && ItemVerbs.Matches(item, argument))
                    return item;
            }

            return null;
        }

        private static string Coins(long silver)
        {
            // Splits silver into gold and silver: 2 * SilverPerGold + 5 reads '2 gold and 5
            // silver', an exact multiple drops the silver part, and less than one gold shows
            // silver alone, even '0 silver'.
            long gold = silver / Money.SilverPerGold;
            long small = silver % Money.SilverPerGold;
            if (gold == 0)
                return small + " silver";
            if (small == 0)
                return gold + " gold";
            return gold + " gold and " + small + " silver";
        }
    }
}
