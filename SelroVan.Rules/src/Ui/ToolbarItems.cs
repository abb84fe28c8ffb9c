using SelroVan.Rules.Combat;
using SelroVan.Rules.Items;

namespace SelroVan.Rules.Ui
{
    /// <summary>
    /// What pressing a bound item on the toolbar does, resolved against the
    /// character who presses it.
    /// </summary>
    public struct ToolbarItemBinding
    {
        /// <summary>The template the button knows.</summary>
        public int Vnum;
        /// <summary>The use action of the template's type; None when the template is unknown.</summary>
        public ItemAction Action;
        /// <summary>What the press means now, or why it means nothing.</summary>
        public ToolbarItemState State;
        /// <summary>The carried or held copy; null when there is none.</summary>
        public Item? Item;

        /// <summary>
        /// Ready implies Item is set, since Resolve only sets Ready once Item is assigned.
        /// </summary>
        public bool Ready => State == ToolbarItemState.Ready;
    }

    /// <summary>
    /// The item toolbar buttons: a button holds an item vnum, and pressing it
    /// uses the matching copy the character has.
    /// </summary>
    public static class ToolbarItems
    {
        /// <summary>
        /// Whether an item type may be bound: any usable type but a fountain.
        /// </summary>
        public static bool CanBind(ItemType type)
            => ItemUse.IsUsable(type) && type != ItemType.Fountain;

        /// <summary>
        /// Resolves a bound vnum: a wand or staff must be held, anything else
        /// carried loose.
        /// </summary>
        public static ToolbarItemBinding Resolve(Character who, int vnum)
        {
            var binding = new ToolbarItemBinding { Vnum = vnum };
            if (who == null) return binding;

            // An unknown vnum leaves Action None and State at its default.
            if (!ItemCatalog.TryGet(vnum, out var template)) return binding;

            binding.Action = ItemUse.For(template.Type);
            // Fountains give Drink but cannot be bound, so they stop here with the default State.
            if (binding.Action == ItemAction.None || !CanBind(template.Type)) return binding;

            if (ItemUse.NeedsHolding(template.Type))
            {
                var held = who.WornAt(WearLocation.Hold);
                // Any held item of the same type counts, whatever its vnum, so a button for one
                // wand fires whichever wand is held.
                if (held?.Template == null || held.Type != template.Type)
                {
                    binding.State = ToolbarItemState.NotHeld;
                    return binding;
                }
                binding.Item = held;
                binding.State = ToolbarItemState.Ready;
                return binding;
            }

            // Worn copies are skipped; the first loose one in inventory order is used.
            binding.Item = FirstCarried(who, vnum);
            binding.State = binding.Item != null
                ? ToolbarItemState.Ready : ToolbarItemState.NotCarried;
            return binding;
        }

        /// <summary>How many loose copies she carries.</summary>
        public static int CarriedCount(Character who, int vnum)
        {
            if (who?.Inventory == null) return 0;
            int n = 0;
            foreach (var it in who.Inventory)
                if (it != null && !it.IsWorn && it.Template != null && it.Template.Vnum == vnum) n++;
            return n;
        }

        private static Item? FirstCarried(Character who, int vnum)
        {
            if (who?.Inventory == null) return null;
            foreach (var it in who.Inventory)
                if (it != null && !it.IsWorn && it.Template != null
                    && it.Template.Vnum == vnum) return it;
            return null;
        }
    }
}
