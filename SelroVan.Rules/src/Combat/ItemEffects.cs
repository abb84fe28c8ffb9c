using System.Collections.Generic;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;

namespace SelroVan.Rules.Combat
{
    /// <summary>
    /// What acid, fire, frost, lightning and poison do to the things a victim carries. Each
    /// item has a chance to suffer, rising with the effect's level and damage (softened past 25
    /// and 50), lower for blessed and high-level items, none for burn-proof ones; what suffers
    /// depends on what the item is.
    /// </summary>
    public static class ItemEffects
    {
        /// <summary>Acid pits armour and eats away clothing, containers, scrolls and staves.</summary>
        public static void AcidOnCarrier(Character victim, int level, int damage, IRandomSource random, List<AddressedMessage> into)
        {
            Sweep(victim, level, damage, random, item =>
            {
                switch (item.Type)
                {
                    case ItemType.Armor:
                        item.AcidPitting++;
                        return Said(into, victim, item, "{0} is pitted and etched!", false);
                    case ItemType.Clothing:
                        return Said(into, victim, item, "{0} is corroded into scrap.", true);
                    case ItemType.Container:
                    case ItemType.CorpsePc:
                    case ItemType.CorpseNpc:
                        return Said(into, victim, item, "{0} fumes and dissolves.", true);
                    case ItemType.Scroll:
                    case ItemType.Staff:
                        return Said(into, victim, item, "{0} is burned into waste.", true);
                    default:
                        return false;
                }
            });
        }

        /// <summary>Fire boils potions and burns scrolls, staves, food and pills.</summary>
        public static void FireOnCarrier(Character victim, int level, int damage, IRandomSource random, List<AddressedMessage> into)
        {
            Sweep(victim, level, damage, random, item =>
            {
                switch (item.Type)
                {
                    case ItemType.Potion: return Said(into, victim, item, "{0} bubbles and boils!", true);
                    case ItemType.Scroll: return Said(into, victim, item, "{0} crackles and burns!", true);
                    case ItemType.Staff: return Said(into, victim, item, "{0} smokes and chars.", true);
                    case ItemType.Food: return Said(into, victim, item, "{0} blackens and crisps!", true);
                    case ItemType.Pill: return Said(into, victim, item, "{0} melts and drips!", true);
                    default: return false;
                }
            });
        }

        /// <summary>Frost freezes and shatters potions and drinks.</summary>
        public static void ColdOnCarrier(Character victim, int level, int damage, IRandomSource random, List<AddressedMessage> into)
        {
            Sweep(victim, level, damage, random, item =>
            {
                if (item.Type != ItemType.Potion && item.Type != ItemType.DrinkContainer) return false;
                return Said(into, victim, item, "{0} freezes and shatters!", true);
            });
        }

        /// <summary>Lightning overloads wands and staves and fuses jewellery.</summary>
        public static void ShockOnCarrier(Character victim, int level, int damage, IRandomSource random,
            List<AddressedMessage> into, float roundSeconds, float now)
        {
            Sweep(victim, level, damage, random, item =>
            {
                switch (item.Type)
                {
                    case ItemType.Wand:
                    case ItemType.Staff:
                        return Said(into, victim, item, "{0} overloads and explodes!", true);
                    case ItemType.Jewelry:
                        return Said(into, victim, item, "{0} is fused into a worthless lump.", true);
                    default:
                        return false;
                }
            });
        }

        /// <summary>Poison taints food and drink, silently.</summary>
        public static void PoisonOnCarrier(Character victim, int level, int damage, IRandomSource random, List<AddressedMessage> into)
        {
            Sweep(victim, level, damage, random, item =>
            {
                if (item.Type != ItemType.Food && item.Type != ItemType.DrinkContainer) return false;
                if ((item.EffectiveExtraFlags & ItemExtraFlags.Bless) != 0) return false;
                item.Poisoned = true;
                return false;
            });
        }

        /// <summary>
        /// The chance (percent) an item suffers: a quarter of the level plus a tenth of the
        /// damage, softened past 25 and again past 50, less 5 when blessed and twice the item's
        /// level; 0 for a burn-proof item.
        /// </summary>
        public static int ChanceFor(Item item, int level, int damage)
        {
            if (item == null || (item.EffectiveExtraFlags & ItemExtraFlags.BurnProof) != 0) return 0;

            int chance = level / 4 + damage / 10;
            if (chance > 25) chance = (chance - 25) / 2 + 25;
            if (chance > 50) chance = (chance - 50) / 2 + 50;
            if ((item.EffectiveExtraFlags & ItemExtraFlags.Bless) != 0) chance -= 5;
            chance -= item.Level * 2;
            return chance < 5 ? 5 : chance > 95 ? 95 : chance;
        }

        /// <summary>Rolls each carried and worn item; an item whose hurt says so is destroyed.</summary>
        private static void Sweep(Character victim, int level, int damage, IRandomSource random, System.Func<Item, bool> hurt)
        {
            if (victim == null || random == null) return;

            var carried = new List<Item>(victim.Inventory);
            for (int slot = 0; slot < Character.WearLocationCount; slot++)
            {
                Item worn = victim.WornAt((WearLocation)slot);
                if (worn != null && !carried.Contains(worn)) carried.Add(worn);
            }

            bool unequipped = false;
            foreach (Item item in carried)
            {
                if (item?.Template == null) continue;
                if (random.Percent() >= ChanceFor(item, level, damage)) continue;
                if (!hurt(item)) continue;

                victim.Inventory.Remove(item);
                if (item.IsWorn)
                {
                    victim.SetWornAt(item.WornAt, null);
                    item.WornAt = WearLocation.None;
                    unequipped = true;
                }
            }

            if (unequipped) Equipment.Recompute(victim);
        }

        /// <summary>Tells the carrier what happened to the item; returns whether it is destroyed.</summary>
        private static bool Said(List<AddressedMessage> into, Character victim, Item item, string format, bool destroyed)
        {
            into?.Add(new AddressedMessage(victim, GameMessage.System(Capitalised(string.Format(format, item.ShortDescription)))));
            return destroyed;
        }

        private static string Capitalised(string text)
        {
            return string.IsNullOrEmpty(text) ? text : char.ToUpperInvariant(text[0]) + text.Substring(1);
        }
    }
}
