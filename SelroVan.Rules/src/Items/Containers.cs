using System.Collections.Generic;
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Items
{
    /// <summary>
    /// The container arithmetic: an item's weight counted through what it
    /// holds, its number of things held counted the same way, the ways
    /// things go into and come out of a container, and whether one thing
    /// fits inside another. Nothing is put into itself or into something
    /// it holds.
    /// </summary>
    public static class Containers
    {
        /// <summary>The fraction of a held item's weight that counts against the container, as a percentage.</summary>
        public static int WeightMultiplier(Item item)
        {
            // Anything that is not a container counts what it holds at full weight. A container
            // with a multiplier of 0 or less also falls back to 100%.
            if (item == null || item.Template.Type != ItemType.Container)
            {
                return 100;
            }
            return item.Template.WeightMultiplier > 0 ? item.Template.WeightMultiplier : 100;
        }

        /// <summary>A container's <c>cont_can_hold</c>, in the tenths of a pound everything here is measured in.</summary>
        public static int CapacityTenths(Item container)
        {
            // Capacity is kept in pounds and everything is compared in tenths. A capacity of 50
            // becomes 500.
            return container == null ? 0 : container.Capacity * 10;
        }

        /// <summary>A container's <c>cont_can_weigh</c> ceiling, in the same tenths.</summary>
        public static int MaxItemWeightTenths(Item container)
        {
            return container == null ? 0 : container.MaxItemWeight * 10;
        }

        /// <summary>
        /// What an item weighs, in tenths of a pound, with what it holds
        /// counted at the container's weight multiplier.
        /// </summary>
        public static int Weight(Item item)
        {
            if (item == null)
            {
                return 0;
            }

            int weight = item.Weight;
            int multiplier = WeightMultiplier(item);
            foreach (Item held in item.Contents)
            {
                // The multiplier applies at every level of nesting, and each level rounds down. A
                // 50% bag holding 15 tenths counts as 7.
                weight += Weight(held) * multiplier / 100;
            }
            return weight;
        }

        /// <summary>What an item weighs through what it holds, with the held items at their full weight.</summary>
        public static int TrueWeight(Item item)
        {
            if (item == null)
            {
                return 0;
            }

            int weight = item.Weight;
            foreach (Item held in item.Contents)
            {
                // Only this top level is at full weight. Held containers still apply their own
                // multipliers to what they hold.
                weight += Weight(held);
            }
            return weight;
        }

        /// <summary>
        /// How many things an item counts for against a carrying limit. A
        /// pile of money, a gem or jewelry counts for nothing, and a
        /// container counts only for what it holds.
        /// </summary>
        public static int Number(Item item)
        {
            if (item == null)
            {
                return 0;
            }

            // Only an item's own type sets its count. Whatever it holds always counts, even inside
            // money or a container.
            int number = 1;
            switch (item.Template.Type)
            {
                case ItemType.Container:
                case ItemType.Money:
                case ItemType.Gem:
                case ItemType.Jewelry:
                    number = 0;
                    break;
            }

            foreach (Item held in item.Contents)
            {
                number += Number(held);
            }
            return number;
        }

        /// <summary>
        /// Move <paramref name="item"/> into <paramref name="container"/>,
        /// checking nothing but that the container is not the item or inside
        /// it: whether it fits is the caller's question to ask first.
        /// </summary>
        public static bool PutIn(Item item, Item container)
        {
            // Holds walks up from the container. This stops an item from being put into itself or
            // into anything it holds, which would form a loop.
            if (item == null || container == null || ReferenceEquals(item, container) || Holds(item, container))
            {
                return false;
            }
            // The item leaves its old holder first, so it is never listed in two containers.
            if (item.Inside != null)
            {
                TakeOut(item);
            }
            container.Contents.Add(item);
            item.Inside = container;
            return true;
        }

        /// <summary>Take the item out of whatever holds it.</summary>
        public static bool TakeOut(Item item)
        {
            if (item?.Inside == null)
            {
                return false;
            }
            item.Inside.Contents.Remove(item);
            item.Inside = null;
            return true;
        }

        /// <summary>Whether <paramref name="item"/> is <paramref name="container"/> or holds it at any depth.</summary>
        public static bool Holds(Item item, Item container)
        {
            // Follows the Inside links upward. This ends only if the chain has no loop, which
            // PutIn keeps true.
            for (Item outer = container; outer != null; outer = outer.Inside)
            {
                if (ReferenceEquals(outer, item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Whether the item fits in the container by total capacity and by
        /// the heaviest single item; a sweep needs it strictly lighter.
        /// </summary>
        public static bool Fits(Item item, Item container, bool sweeping = false)
        {
            if (item == null || container == null)
            {
                return false;
            }
            int weight = Weight(item);
            // TrueWeight counts the container's own weight against its capacity, along with what
            // it already holds.
            if (weight + TrueWeight(container) > CapacityTenths(container))
            {
                return false;
            }
            // A normal put allows an item exactly at the per-item limit. A sweep needs it strictly
            // below.
            return sweeping ? weight < MaxItemWeightTenths(container) : weight <= MaxItemWeightTenths(container);
        }

        /// <summary>A copy of what the container holds, so that moving an item as you go is safe.</summary>
        public static List<Item> Snapshot(Item container)
        {
            return container == null ? new List<Item>() : new List<Item>(container.Contents);
        }

        public static bool Has(Item item, ContainerFlags flag)
        {
            return item != null && (item.Container & flag) != 0;
        }

        public static void Set(Item item, ContainerFlags flag)
        {
            if (item != null)
            {
                item.Container |= flag;
            }
        }

        public static void Clear(Item item, ContainerFlags flag)
        {
            if (item != null)
            {
                item.Container &= ~flag;
            }
        }
    }
}
