using System.Collections.Generic;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Progression;

namespace SelroVan.Rules.Items
{
    /// <summary>
    /// Getting a better deal at a shop than the shopkeeper first offers — the haggle checks
    /// wherever a shopkeeper quotes a price (buy, sell, repair), each improving the skill on
    /// success with the same difficulty.
    /// </summary>
    public static class Haggling
    {
        /// <summary>The skill's lowercase word.</summary>
        public const string SkillName = "haggle";

        /// <summary>How difficult haggling always is — the same constant for all three checks.</summary>
        public const int Difficulty = 4;

        /// <summary>What the shopper reads on success, for a purchase.</summary>
        public const string HaggledBuying = "You haggle with the shopkeeper.";

        /// <summary>For a sale.</summary>
        public const string HaggledSelling = "You haggle with the shopkeeper.";

        /// <summary>For a repair.</summary>
        public const string HaggledRepairing = "You haggle over the price.";

        /// <summary>
        /// A sale's haggled price is clamped at this percentage of the shopkeeper's asking price
        /// for that item. Buying and repairing have no such ceiling.
        /// </summary>
        public const int SellCeilingPercent = 95;

        /// <summary>
        /// Haggle to buy: roll a percentage against the shopper's skill; on success the price comes
        /// down by that percentage of half the item's cost, never below 0, and the skill may improve.
        /// </summary>
        public static HaggleResult OnBuy(Character shopper, Item item, long price,
            IRandomSource random, ICollection<SkillLearned> learned = null)
        {
            if (!Allowed(item))
            {
                return None(price);
            }
            // A failed roll leaves the price as it was and gives no chance to improve.
            if (!Rolls(shopper, random, out int roll))
            {
                return None(price);
            }
            // The cost is 200 and the roll is 30, so the swing is 100 * 30 / 100 = 30 off the
            // price.
            long reduction = Swing(item, roll);
            SkillImprovement.Improve(shopper, SkillName, success: true, Difficulty, random, learned);
            return new HaggleResult
            {
                Succeeded = true,
                Price = price - reduction < 0 ? 0 : price - reduction,
                Said = HaggledBuying,
            };
        }

        /// <summary>
        /// Haggle to sell: on success the quoted <paramref name="price"/> goes up by the same swing
        /// as buying, but never past <see cref="SellCeilingPercent"/> of <paramref name="askingPrice"/>,
        /// never past what the keeper has in <paramref name="keeperPurse"/>, and never below the
        /// original quote; the skill may improve.
        /// </summary>
        public static HaggleResult OnSell(Character shopper, Item item, long price, long askingPrice,
            long keeperPurse, IRandomSource random, ICollection<SkillLearned> learned = null)
        {
            if (!Allowed(item))
            {
                return None(price);
            }
            if (!Rolls(shopper, random, out int roll))
            {
                return None(price);
            }
            long raised = price + Swing(item, roll);
            // Asking 1000 puts the ceiling at 950, so a quote of 900 with a swing of 80 ends at
            // 950.
            long ceiling = SellCeilingPercent * askingPrice / 100;
            if (raised > ceiling)
            {
                raised = ceiling;
            }
            if (raised > keeperPurse)
            {
                raised = keeperPurse;
            }
            // This comes last, so a keeper's purse below the original quote cannot push the price
            // down; the quote stands even if the keeper cannot pay it.
            if (raised < price)
            {
                raised = price; // never below the original quote
            }
            SkillImprovement.Improve(shopper, SkillName, success: true, Difficulty, random, learned);
            return new HaggleResult
            {
                Succeeded = true,
                Price = raised,
                Said = HaggledSelling,
            };
        }

        /// <summary>
        /// Haggle to repair: on success the repair's cost drops by a quarter, and the skill may
        /// improve.
        /// </summary>
        public static HaggleResult OnRepair(Character shopper, long price,
            IRandomSource random, ICollection<SkillLearned> learned = null)
        {
            if (!Rolls(shopper, random, out int roll))
            {
                return None(price);
            }
            SkillImprovement.Improve(shopper, SkillName, success: true, Difficulty, random, learned);
            // Integer quarter: a price of 10 becomes 10 - 2 = 8, and a price of 3 or less is not
            // reduced.
            return new HaggleResult
            {
                Succeeded = true,
                Price = price - price / 4,
                Said = HaggledRepairing,
            };
        }

        /// <summary>The shopper's haggle roll against their own skill — false when there is no
        /// shopper or no random source, or the roll is not below the skill.</summary>
        private static bool Rolls(Character shopper, IRandomSource random, out int roll)
        {
            roll = 0;
            if (shopper == null || random == null)
            {
                return false;
            }
            roll = random.Percent();
            // A roll below the skill succeeds, so a skill of 0 never succeeds.
            return roll < SkillLookup.Of(shopper, SkillName);
        }

        /// <summary>The rolled percentage of half the item's cost, in whole units.</summary>
        private static long Swing(Item item, int roll)
        {
            // Halving comes before the multiplication, so an odd cost loses its last unit: a cost
            // of 7 and a roll of 50 give 3 * 50 / 100 = 1.
            return item.Cost / 2 * roll / 100;
        }

        /// <summary>
        /// Whether an item's cost can be haggled over at all — not when it is flagged to be
        /// extracted on sale.
        /// </summary>
        private static bool Allowed(Item item)
        {
            return item != null
                && (item.Template.ExtraFlags & ItemExtraFlags.SellExtract) == 0;
        }

        private static HaggleResult None(long price)
        {
            return new HaggleResult { Succeeded = false, Price = price };
        }
    }
}
