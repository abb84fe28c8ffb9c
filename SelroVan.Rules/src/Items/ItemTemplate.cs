using System.Collections.Generic;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Items;

/// <summary>
/// An item's static type data (C: <c>OBJ_INDEX_DATA</c>); live objects
/// reference one of these and layer instance state (condition,
/// contents) on top.
/// </summary>
/// <remarks>
/// A port type whose fields trace to <c>OBJ_INDEX_DATA</c>, its weapon
/// values, and its armour block.
/// </remarks>
public class ItemTemplate
{
    public int Vnum;
    public string Name = "";
    public string ShortDescription = "";
    public ItemType Type;
    public WearFlags WearFlags;
    public ItemExtraFlags ExtraFlags;
    public int Level;
    public int Weight;
    public long Cost;

    /// <summary>
    /// Weapon class and damage dice; meaningful only for
    /// <see cref="ItemType.Weapon"/> (C: <c>value[0..3]</c>).
    /// </summary>
    public WeaponClass WeaponClass;
    public int DiceNumber;
    public int DiceSize;
    /// <summary>
    /// Weapons default to bash damage unless a template sets otherwise.
    /// </summary>
    public DamageClass DamageType = DamageClass.Bash;
    public WeaponType WeaponFlags;

    /// <summary>
    /// Container capacity and state; meaningful only for
    /// <see cref="ItemType.Container"/> (C: <c>value[0]</c> and
    /// <c>value[1]</c>).
    /// </summary>
    public int Capacity;
    public ContainerFlags ContainerFlags;

    /// <summary>Lamp fuel in hours; meaningful only for <see cref="ItemType.Light"/> (C: <c>value[2]</c>).</summary>
    public int LightHours;

    /// <summary>Fullness; meaningful only for food and drink containers (C: <c>value[1]</c>).</summary>
    public int FullHours;

    /// <summary>Nourishment hours an instance starts with.</summary>
    public int NourishHours;

    /// <summary>Poison flag; <c>value[3] == 1</c> means the content is poisoned.</summary>
    public bool Poisoned;

    /// <summary>Unlocks the container; meaningful only for containers (C: <c>value[2]</c>).</summary>
    public int KeyVnum;

    /// <summary>Weight limit; meaningful only for containers (C: <c>value[3]</c>).</summary>
    public int MaxItemWeight;

    /// <summary>The condition of a pristine, unworn item.</summary>
    public const int ConditionPristine = 100;

    /// <summary>Condition, 0–100.</summary>
    public int Condition = ConditionPristine;

    /// <summary>
    /// Armor values indexed by <see cref="ArmorCategory"/> — pierce,
    /// bash, slash, exotic; meaningful only for
    /// <see cref="ItemType.Armor"/>.
    /// </summary>
    public readonly int[] ArmourValues = new int[4];

    /// <summary>The liquid a drink container holds, a <see cref="Liquids"/> name.</summary>
    public string LiquidName = "";

    /// <summary>The container's weight multiplier, a percent; 100 is the flat allowance.</summary>
    public int WeightMultiplier = 100;

    /// <summary>The units a drink container holds.</summary>
    public int LiquidCapacity;

    /// <summary>The units an instance's vessel starts with.</summary>
    public int LiquidAmount;

    /// <summary>How many can use a piece of furniture at once (C: <c>value[0]</c>).</summary>
    public int FurnitureCapacity;

    /// <summary>The postures a piece of furniture offers, and at/on/in (C: <c>value[2]</c>).</summary>
    public FurnitureFlags Postures;

    /// <summary>A piece of furniture's healing rate, a percent (C: <c>value[3]</c>); 100 is neutral.</summary>
    public int HealPercent = 100;

    /// <summary>A piece of furniture's mana rate, a percent (C: <c>value[4]</c>); 100 is neutral.</summary>
    public int ManaPercent = 100;

    /// <summary>The level a wand or staff casts at (C: <c>value[0]</c>).</summary>
    public int SpellLevel;

    /// <summary>Charges a wand or staff holds when full (C: <c>value[1]</c>).</summary>
    public int MaxCharges;

    /// <summary>Charges a new wand or staff starts with (C: <c>value[2]</c>).</summary>
    public int ChargesLeft;

    /// <summary>The spell a wand or staff casts, a spell table name (C: <c>value[3]</c>).</summary>
    public string SpellName;

    /// <summary>Structured applies — location/modifier pairs.</summary>
    public readonly List<ItemModifier> Modifiers = new List<ItemModifier>();

    /// <summary>
    /// Fluent helper for populating armor values by category.
    /// </summary>
    public ItemTemplate WithArmour(ArmorCategory category, int points)
    {
        // The category's numeric value is the index, so it must lie within 0 to 3.
        ArmourValues[(int)category] = points;
        return this;
    }

    /// <summary>Fluent helper for populating all four armor categories at once.</summary>
    public ItemTemplate WithArmour(int pierce, int bash, int slash, int exotic)
    {
        ArmourValues[0] = pierce;
        ArmourValues[1] = bash;
        ArmourValues[2] = slash;
        ArmourValues[3] = exotic;
        return this;
    }

    /// <summary>Fluent helper for appending a structured apply.</summary>
    public ItemTemplate WithModifier(ApplyLocation location, int modifier)
    {
        Modifiers.Add(new ItemModifier(location, modifier));
        return this;
    }

    /// <summary>
    /// Whether the item can be picked up (C: the <c>ITEM_TAKE</c> wear
    /// flag).
    /// </summary>
    public bool CanBeTaken => (WearFlags & WearFlags.Take) != 0;

    /// <summary>
    /// The weapon skill the item trains, looked up from the weapon
    /// class.
    /// </summary>
    public string WeaponSkillName => WeaponClass.ToSkillName();

    /// <summary>
    /// C: <c>IS_WEAPON_STAT(weapon, STRAPPED_TWO_HANDS)</c> — the item
    /// needs both hands.
    /// </summary>
    public bool IsTwoHanded => (WeaponFlags & WeaponType.TwoHands) != 0;

    /// <summary>
    /// The weapon profile a held weapon swings with. A non-weapon or an
    /// entry with zero dice reads as bare
    /// <see cref="WeaponProfile.Unarmed"/>.
    /// </summary>
    public WeaponProfile ToWeaponProfile()
    {
        // Any non-weapon, or a weapon with a zero or negative dice count or size, swings as
        // unarmed rather than rolling zero dice.
        if (Type != ItemType.Weapon || DiceNumber <= 0 || DiceSize <= 0)
            return WeaponProfile.Unarmed;

        return new WeaponProfile
        {
            SkillName = WeaponSkillName,
            DamageType = DamageType,
            DiceNumber = DiceNumber,
            DiceSize = DiceSize,
            WeaponClass = WeaponClass,
            Special = WeaponFlags,
            Level = Level,
        };
    }
}
