using SelroVan.Rules.Combat;
using SelroVan.Rules.Items;

namespace SelroVan.Rules.Ui
{
    /// <summary>
    /// What using an item does by its type, and the command word each item
    /// action is sent as.
    /// </summary>
    public static class ItemUse
    {
        /// <summary>
        /// The use action for an item type.  None means the type has no use
        /// of its own.
        /// </summary>
        public static ItemAction For(ItemType type)
        {
            // Types with no case here return None and are treated as unusable by IsUsable and the
            // toolbar.
            switch (type)
            {
                case ItemType.Food:           return ItemAction.Eat;
                case ItemType.Pill:           return ItemAction.Eat;
                case ItemType.DrinkContainer: return ItemAction.Drink;
                case ItemType.Fountain:       return ItemAction.Drink;
                case ItemType.Potion:         return ItemAction.Quaff;
                case ItemType.Scroll:         return ItemAction.Recite;
                case ItemType.Wand:           return ItemAction.Zap;
                case ItemType.Staff:          return ItemAction.Brandish;
                default:                      return ItemAction.None;
            }
        }

        /// <summary>Whether the type has a use action at all.</summary>
        public static bool IsUsable(ItemType type) => For(type) != ItemAction.None;

        /// <summary>Wands and staves are carried and aimed, not swallowed.</summary>
        public static bool NeedsHolding(ItemType type)
            => type == ItemType.Wand || type == ItemType.Staff;

        /// <summary>
        /// The command an action is sent as.  Empty for None.
        /// </summary>
        public static string VerbName(ItemAction action)
        {
            // The returned word must match a command name; an empty result means there is no
            // command to send.
            switch (action)
            {
                case ItemAction.Eat:     return "eat";
                case ItemAction.Drink:   return "drink";
                case ItemAction.Quaff:   return "quaff";
                case ItemAction.Recite:  return "recite";
                case ItemAction.Zap:     return "zap";
                case ItemAction.Brandish:return "brandish";
                case ItemAction.Fill:    return "fill";
                case ItemAction.Pour:    return "pour";
                // Every spell on an item goes through the one command.
                case ItemAction.Fireproof:
                case ItemAction.EnchantArmour:
                case ItemAction.EnchantWeapon:
                case ItemAction.CreateWater:
                case ItemAction.Recharge:          return "cast";
                // Envenom is a skill with its own command, so it is not sent through cast.
                case ItemAction.Envenom:           return "envenom";
                case ItemAction.Equip:             return "wear";
                case ItemAction.Drop:              return "drop";
                case ItemAction.Bed:               return "sleep";
                default:                           return "";
            }
        }
    }
}
