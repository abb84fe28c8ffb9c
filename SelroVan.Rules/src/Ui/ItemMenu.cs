using System.Collections.Generic;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Items;

namespace SelroVan.Rules.Ui
{
    /// <summary>
    /// The right-click menu for an item: one row per action it offers.  A
    /// disabled row carries the reason the action cannot be done now.
    /// </summary>
    public static class ItemMenu
    {
        /// <summary>The header the spell rows are filed under.</summary>
        public const string MagicGroup = "Magic";

        /// <summary>
        /// Labels shown on the menu rows; the spell rows are grouped under MagicGroup.
        /// </summary>
        public const string FireproofLabel    = "Fireproof";
        public const string EnchantArmourLabel = "Enchant armor";
        public const string EnchantWeaponLabel = "Enchant weapon";
        public const string CreateWaterLabel  = "Create water";
        public const string EnvenomLabel      = "Envenom";
        public const string RechargeLabel     = "Recharge";

        public const string EatLabel    = "Eat";
        public const string DrinkLabel  = "Drink";
        public const string FillLabel   = "Fill";
        public const string PourLabel   = "Pour out";
        public const string EquipLabel  = "Equip";
        public const string DropLabel   = "Drop";
        public const string BedLabel    = "Sleep on";

        public const string CannotCast  = "You don't know how to do that.";
        public const string AlreadyWorn = "You are already wearing it.";

        /// <summary>
        /// The menu rows for one item; empty when the character, the item or
        /// its template is missing.
        /// </summary>
        public static List<ItemMenuEntry> For(Character who, Item item, Item? fountain = null,
                                              bool tooFullToEat = false)
        {
            // The rows come out in the order of the calls below, which is the order the menu shows
            // them, with Drop always last.
            var rows = new List<ItemMenuEntry>();
            // The template is required because Watering and Wearing read it.
            if (who == null || item == null || item.Template == null) return rows;

            Magic(who, item, rows);
            Consuming(who, item, rows, fountain, tooFullToEat);
            Charges(who, item, rows);
            Wearing(who, item, rows);
            Bedding(who, item, rows);
            Dropping(item, rows);
            return rows;
        }

        /// <summary>
        /// Spells cast on the item — fireproof, create water, envenom, and
        /// enchant armour or weapon — each offered only to one who knows it.
        /// </summary>
        private static void Magic(Character who, Item item, List<ItemMenuEntry> rows)
        {
            if (SkillUse.CanUse(who, "fireproof"))
            {
                // Already burn-proof items still get the row, greyed, so the player sees why.
                bool already = (item.EffectiveExtraFlags & ItemExtraFlags.BurnProof) != 0;
                rows.Add(new ItemMenuEntry
                {
                    Action = ItemAction.Fireproof, Label = FireproofLabel, Magic = true,
                    Enabled = !already,
                    Reason = already
                        ? string.Format("{0} is already protected from burning.", item.ShortDescription)
                        : "",
                });
            }

            Watering(who, item, rows);
            Envenoming(who, item, rows);

            bool armour = item.Type == ItemType.Armor;
            bool weapon = item.Type == ItemType.Weapon;
            // Only armour and weapons can be enchanted; other types get no enchant row at all.
            if (!armour && !weapon) return;

            string skill = armour ? "enchant armor"
                                  : "enchant weapon";
            if (!SkillUse.CanUse(who, skill)) return;

            rows.Add(new ItemMenuEntry
            {
                Action = armour ? ItemAction.EnchantArmour : ItemAction.EnchantWeapon,
                Label  = armour ? EnchantArmourLabel : EnchantWeaponLabel,
                Magic  = true,
                Enabled = !item.IsWorn,
                Reason = item.IsWorn ? "The item must be carried to be enchanted." : "",
            });
        }

        // --------------------------------------------- skills cast on the item

        /// <summary>
        /// Create water, on a drink container: refused when it holds some
        /// other liquid or is already full of water.
        /// </summary>
        private static void Watering(Character who, Item item, List<ItemMenuEntry> rows)
        {
            if (item.Type != ItemType.DrinkContainer) return;
            if (!SkillUse.CanUse(who, CreationSpells.CreateWaterEntry.Name)) return;

            // Water may be topped up; any other liquid blocks it. An empty container counts as
            // unmixed whatever its LiquidName says.
            bool mixed = item.LiquidAmount != 0
                      && !string.Equals(item.LiquidName, "water",
                                        System.StringComparison.OrdinalIgnoreCase);
            // For example an amount of 10 against a capacity of 10 is full and refused.
            bool alreadyFull = item.LiquidAmount >= item.Template.LiquidCapacity;

            string why = mixed ? "It contains some other liquid."
                               : alreadyFull ? "It is already full of water." : "";

            rows.Add(new ItemMenuEntry
            {
                Action = ItemAction.CreateWater, Label = CreateWaterLabel, Magic = true,
                Enabled = why.Length == 0,
                Reason  = why,
            });
        }

        /// <summary>
        /// Envenom: food and drink may always be poisoned; a weapon only when
        /// it is edged and not already envenomed.
        /// </summary>
        private static void Envenoming(Character who, Item item, List<ItemMenuEntry> rows)
        {
            if (!SkillUse.CanUse(who, "envenom")) return;

            // Food and drink containers leave the reason empty, so the row is enabled without the
            // edged or already-poisoned checks.
            bool foodOrDrink = item.Type == ItemType.Food
                            || item.Type == ItemType.DrinkContainer;
            bool wrongTool = item.Type != ItemType.Weapon;

            // Checks run in order and the first failure becomes the reason; a non-weapon is
            // refused before edge or poison are looked at.
            string why = foodOrDrink
                ? ""
                : wrongTool
                    ? string.Format("You can't poison {0}.", item.ShortDescription)
                    : !EnvenomSkill.IsEnvenomable(item)
                        ? "You can only envenom edged weapons."
                        : item.PoisonTicks > 0
                            ? string.Format("{0} is already envenomed.", item.ShortDescription)
                            : "";

            rows.Add(new ItemMenuEntry
            {
                Action = ItemAction.Envenom, Label = EnvenomLabel, Magic = true,
                Enabled = why.Length == 0, Reason = why,
            });
        }

        // ----------------------------------------- the plain use of the item

        /// <summary>Everyone's own item verbs — nobody is told to learn to eat.</summary>
        private static void Consuming(Character who, Item item, List<ItemMenuEntry> rows,
                                      Item? fountain, bool tooFullToEat)
        {
            switch (item.Type)
            {
                case ItemType.Food:
                    rows.Add(new ItemMenuEntry
                    {
                        Action = ItemAction.Eat, Label = EatLabel,
                        Enabled = !tooFullToEat,
                        Reason  = tooFullToEat ? "You are too full to eat more." : "",
                    });
                    break;

                case ItemType.DrinkContainer:
                case ItemType.Fountain:
                    // Zero or a negative amount both count as empty, for drinking and for pouring.
                    bool empty = item.LiquidAmount <= 0;
                    rows.Add(new ItemMenuEntry
                    {
                        Action = ItemAction.Drink, Label = DrinkLabel,
                        Enabled = !empty,
                        Reason  = empty ? "It is already empty." : "",
                    });
                    // A fountain can only be drunk from; fill and pour are for containers.
                    if (item.Type != ItemType.DrinkContainer) break;

                    // A null refusal means filling is allowed now.
                    string fillWhy = FillVerb.Refusal(who, item, fountain, true);
                    rows.Add(new ItemMenuEntry
                    {
                        Action = ItemAction.Fill, Label = FillLabel,
                        Enabled = fillWhy == null, Reason = fillWhy ?? "",
                    });
                    rows.Add(new ItemMenuEntry
                    {
                        Action = ItemAction.Pour, Label = PourLabel,
                        Enabled = !empty, Reason = empty ? "It's already empty." : "",
                    });
                    break;
            }
        }

        /// <summary>
        /// Recharge, for a wand or staff: needs the spell, and an item with
        /// no maximum charges left has already been recharged once.
        /// </summary>
        private static void Charges(Character who, Item item, List<ItemMenuEntry> rows)
        {
            if (item.Type != ItemType.Wand && item.Type != ItemType.Staff) return;

            bool known     = SkillUse.CanUse(who, RechargeSpell.Entry.Name);
            // The recharge row shows for a wand or staff even without the spell, greyed with
            // CannotCast, unlike the other spell rows, which are hidden.
            bool recharged = item.MaxCharges <= 0;

            rows.Add(new ItemMenuEntry
            {
                Action = ItemAction.Recharge, Label = RechargeLabel,
                Enabled = known && !recharged,
                Reason  = !known ? CannotCast
                        : recharged ? "That item has already been recharged once."
                        : "",
            });
        }

        /// <summary>
        /// Wear, in the slot the wear command itself would pick: offered when
        /// the item fits a slot, and greyed with the reason when it cannot be
        /// worn now or is already worn.
        /// </summary>
        private static void Wearing(Character who, Item item, List<ItemMenuEntry> rows)
        {
            WearLocation slot = Equipment.ChooseSlot(who, item.Template);
            // An item with no slot is skipped unless it is already worn, which still shows the
            // greyed row.
            if (slot == WearLocation.None && !item.IsWorn) return;

            if (item.IsWorn)
            {
                rows.Add(new ItemMenuEntry
                {
                    Action = ItemAction.Equip, Label = EquipLabel,
                    Enabled = false, Reason = AlreadyWorn,
                });
                return;
            }

            WearError reason = Equipment.CanWear(who, item, slot);
            rows.Add(new ItemMenuEntry
            {
                Action = ItemAction.Equip, Label = EquipLabel,
                Enabled = reason == WearError.None,
                Reason  = reason == WearError.None ? "" : Equipment.Describe(reason),
            });
        }

        /// <summary>
        /// Sleep on, for furniture that allows sleeping; greyed when the item
        /// cannot be let go of or she is already asleep.
        /// </summary>
        private static void Bedding(Character who, Item item, List<ItemMenuEntry> rows)
        {
            if (!Furniture.Allows(item, Position.Sleeping)) return;

            // NoDrop also blocks sleeping on the item, with the same wording as Drop.
            bool pinned   = (item.EffectiveExtraFlags & ItemExtraFlags.NoDrop) != 0;
            bool bedded   = who.Position == Position.Sleeping;

            rows.Add(new ItemMenuEntry
            {
                Action = ItemAction.Bed, Label = BedLabel,
                Enabled = !pinned && !bedded,
                Reason  = pinned   ? "You can't let go of it."
                        : bedded   ? "You are already sleeping." : "",
            });
        }

        /// <summary>
        /// Drop, offered last; greyed for an item that cannot be let go of.
        /// </summary>
        private static void Dropping(Item item, List<ItemMenuEntry> rows)
        {
            bool pinned = (item.EffectiveExtraFlags & ItemExtraFlags.NoDrop) != 0;
            rows.Add(new ItemMenuEntry
            {
                Action = ItemAction.Drop, Label = DropLabel,
                Enabled = !pinned,
                Reason  = pinned ? "You can't let go of it." : "",
            });
        }
    }
}
