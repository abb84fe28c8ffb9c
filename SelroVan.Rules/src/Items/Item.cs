using System;
using System.Collections.Generic;
using System.Threading;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Items;

/// <summary>
/// A live instance of an item — a <see cref="ItemTemplate"/> with state
/// that accumulates through the game (C: <c>OBJ_DATA</c>).
/// </summary>
/// <remarks>
/// State lives here, not on the template, so two instances of one
/// template can be damaged, opened, or filled independently.
/// </remarks>
public class Item
{
    /// <summary>
    /// Shared counter across all instances; Interlocked keeps ids unique when items are created
    /// from several threads.
    /// </summary>
    private static int nextInstanceId;

    public readonly ItemTemplate Template;
    /// <summary>
    /// Ids start at 1 and are assigned once at construction, never reused within a process.
    /// </summary>
    public int InstanceId { get; } = Interlocked.Increment(ref nextInstanceId);
    /// <summary>Condition, 0–100.</summary>
    public int Condition;
    /// <summary>
    /// Gold value (C: <c>OBJ_DATA.cost</c>), seeded from
    /// <see cref="ItemTemplate.Cost"/>.
    /// </summary>
    public long Cost;
    /// <summary>
    /// Fullness (C: <c>OBJ_DATA.value[1]</c>), seeded from
    /// <see cref="ItemTemplate.FullHours"/>.
    /// </summary>
    public int FullHours;
    /// <summary>
    /// Nourishment hours remaining, seeded from
    /// <see cref="ItemTemplate.NourishHours"/>.
    /// </summary>
    public int NourishHours;
    /// <summary>
    /// Drinks left in the vessel (C: <c>OBJ_DATA.value[1]</c>) — a drink
    /// container's own count.
    /// </summary>
    public int LiquidAmount;
    /// <summary>
    /// Poisoned state (C: <c>OBJ_DATA.value[3]</c>).
    /// </summary>
    public bool Poisoned;

    /// <summary>
    /// The object this one sits inside (C: <c>OBJ_DATA.in_obj</c>).
    /// </summary>
    public Item Inside;

    /// <summary>
    /// Items this one holds (C: <c>OBJ_DATA.contains</c>) — the inverse
    /// relation of <see cref="Inside"/>.
    /// </summary>
    public readonly List<Item> Contents = new List<Item>();

    /// <summary>A container's volume allowance (C: <c>OBJ_DATA.value[0]</c>).</summary>
    public int Capacity;

    /// <summary>A container's weight allowance (C: <c>OBJ_DATA.value[3]</c>).</summary>
    public int MaxItemWeight;

    /// <summary>Whether this item carries packable things — the capability the loot paths test instead of the container item type.</summary>
    public bool CanHoldThings => Template.Type == ItemType.Container
        || Template.Type == ItemType.CorpseNpc
        || Template.Type == ItemType.CorpsePc;

    /// <summary>Whether the container is shut (C: <c>HAS_BIT(in_obj->value[1], CONT_CLOSED)</c>).</summary>
    public bool IsClosed => (Container & ContainerFlags.Closed) != 0;

    /// <summary>A container's state flags (C: <c>OBJ_DATA.value[1]</c>). Seeds from the template.</summary>
    public ContainerFlags Container;

    /// <summary>Silver coin pile size (C: <c>OBJ_DATA.value[0]</c>).</summary>
    public int Silver;

    /// <summary>Gold coin pile size (C: <c>OBJ_DATA.value[1]</c>).</summary>
    public int Gold;

    /// <summary>Weight in tenths of a pound (C: <c>OBJ_DATA.weight</c>).</summary>
    public int Weight;

    /// <summary>Item level (C: <c>OBJ_DATA.level</c>).</summary>
    public int Level;

    /// <summary>The item's timer (C: <c>OBJ_DATA.timer</c>).</summary>
    public int Timer;

    /// <summary>Character name the item is marked to belong to. Null on most items.</summary>
    public string Owner;

    /// <summary>
    /// Copies each mutable value from the template so later changes touch only this instance.
    /// </summary>
    public Item(ItemTemplate template)
    {
        // A template is required; every derived member reads Template without a null check.
        Template = template ?? throw new ArgumentNullException(nameof(template));
        Condition = template.Condition;
        Container = template.ContainerFlags;
        Level = template.Level;
        Weight = template.Weight;
        Cost = template.Cost;
        FullHours = template.FullHours;
        NourishHours = template.NourishHours;
        LiquidAmount = template.LiquidAmount;
        Poisoned = template.Poisoned;
        Capacity = template.Capacity;
        MaxItemWeight = template.MaxItemWeight;
        SpellLevel = template.SpellLevel;
        MaxCharges = template.MaxCharges;
        ChargesLeft = template.ChargesLeft;
        SpellName = template.SpellName;
    }

    /// <summary>Keyword the item answers to (C: <c>name</c>).</summary>
    public string Name => Template.Name;

    /// <summary>Where the item is worn, or <c>None</c> if it's not.</summary>
    public WearLocation WornAt = WearLocation.None;

    /// <summary>Whether the item is worn somewhere.</summary>
    public bool IsWorn => WornAt != WearLocation.None;

    /// <summary>A replacement for the template's short description. Null means the template's own text — the template field itself never mutates.</summary>
    public string ShortDescriptionOverride;

    /// <summary>The description naming this item (C: <c>short_descr</c>) — the override, else the template's own.</summary>
    public string ShortDescription => ShortDescriptionOverride ?? Template.ShortDescription;

    /// <summary>A replacement for the template's item type (a corpse part turned to trash); null keeps the template's.</summary>
    public ItemType? TypeOverride;

    /// <summary>What kind of item this is: the override, else the template's type.</summary>
    public ItemType Type => TypeOverride ?? Template.Type;

    /// <summary>
    /// Whether the item holds its own copy of the template's modifiers and extra flags
    /// (C: <c>obj->enchanted</c>), made by <see cref="MakeOwnCopy"/>.
    /// </summary>
    public bool Enchanted;

    /// <summary>The item's own modifiers, meaningful once <see cref="Enchanted"/>.</summary>
    public readonly List<ItemModifier> OwnModifiers = new List<ItemModifier>();

    /// <summary>The item's own extra flags, meaningful once <see cref="Enchanted"/>.</summary>
    public ItemExtraFlags OwnExtraFlags;

    /// <summary>The modifiers in force: the item's own copy once enchanted, else the template's.</summary>
    public IReadOnlyList<ItemModifier> EffectiveModifiers => Enchanted ? OwnModifiers : Template.Modifiers;

    /// <summary>The extra flags in force: the item's own copy once enchanted, else the template's.</summary>
    public ItemExtraFlags EffectiveExtraFlags => Enchanted ? OwnExtraFlags : Template.ExtraFlags;

    /// <summary>
    /// Gives the item its own copy of the template's modifiers and extra flags, so changing
    /// them leaves the shared template alone. A second call keeps the copy already made.
    /// </summary>
    public void MakeOwnCopy()
    {
        if (Enchanted) return;
        OwnModifiers.Clear();
        OwnModifiers.AddRange(Template.Modifiers);
        OwnExtraFlags = Template.ExtraFlags;
        Enchanted = true;
    }

    /// <summary>A replacement for the template's liquid once the vessel is refilled; null keeps the template's.</summary>
    public string LiquidNameOverride;

    /// <summary>The liquid a vessel holds, a <see cref="Liquids"/> name.</summary>
    public string LiquidName => LiquidNameOverride ?? Template.LiquidName;

    /// <summary>Ticks the poison on an envenomed weapon lasts; 0 for none.</summary>
    public int PoisonTicks;

    /// <summary>The level the envenoming poison strikes at.</summary>
    public int PoisonLevel;

    /// <summary>How far acid has pitted the item.</summary>
    public int AcidPitting;

    /// <summary>Charges a wand or staff has left (C: <c>value[2]</c>).</summary>
    public int ChargesLeft;

    /// <summary>Charges a wand or staff holds when full (C: <c>value[1]</c>); 0 once it can take no more recharging.</summary>
    public int MaxCharges;

    /// <summary>The spell a wand or staff casts (C: <c>value[3]</c>).</summary>
    public string SpellName;

    /// <summary>The level a wand or staff casts at (C: <c>value[0]</c>).</summary>
    public int SpellLevel;

    /// <summary>The room vnum a portal leads to.</summary>
    public int PortalTo;

    /// <summary>Whether the item is a shopkeeper's stock rather than something carried.</summary>
    public bool ShopStock;

    /// <summary>Whether a shop never runs out of the item (C: <c>ITEM_INVENTORY</c>).</summary>
    public bool IsEndlessStock => (EffectiveExtraFlags & ItemExtraFlags.Inventory) != 0;

    /// <summary>The item's short description, falling back to its keyword when it is empty.</summary>
    public override string ToString() =>
        ShortDescription.Length > 0 ? ShortDescription : Template.Name;
}
