/*
 * Enchants a carried armour or weapon by changing the item itself. Cast first checks the item's
 * type and that it is not worn. It then gets a failure chance from FailureChance and rolls a
 * percentage. The roll falls into one of four bands, each set by fractions of that chance: the
 * item evaporates, is stripped, is left unchanged, or is improved. LastResult is static state that
 * every valid cast overwrites. Only Improve marks the outcome as succeeded.
 */
using System;
using SelroVan.Rules.Commands;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;

namespace SelroVan.Rules.Combat;

/// <summary>
/// The two enchant spells — enchant armor and enchant weapon.
/// </summary>
/// <remarks>
/// Both mutate the item rather than a character; the outcome of the last cast is kept in
/// <see cref="LastResult"/>.
/// </remarks>
public static class EnchantSpells
{
    public const string ArmourSkill = "enchant armor";
    public const string WeaponSkill = "enchant weapon";

    public const string NotArmour = "That isn't an armor.";
    public const string NotWeapon = "That isn't a weapon.";
    public const string MustBeCarried = "The item must be carried to be enchanted.";

    public const string Evaporates = "{0} flares blindingly... and evaporates!";
    public const string GlowsThenFades = "{0} glows brightly, then fades...oops.";
    public const string NothingSeemed = "Nothing seemed to happen.";
    public const string GoldAura = "{0} shimmers with a gold aura.";
    public const string BrilliantGold = "{0} glows a brillant gold!";

    /// <summary>
    /// The starting failure chance, before modifiers, level, bless and glow; clamped 5-85.
    /// </summary>
    public const int BaseFail = 25;

    public const int FailFloor = 5;
    public const int FailCeiling = 85;

    /// <summary>
    /// Added for every modifier that is not one the spell enchants.
    /// </summary>
    public const int UnrelatedAffectCost = 20;

    /// <summary>
    /// Improve raises the level only of items below this, so an item at or above it keeps its
    /// level, and one at 70 stays at 70.
    /// </summary>
    public const int LevelHero = 71;

    /// <summary>
    /// Only casts that pass every refusal set this, so a "not an armor", "not a weapon" or
    /// worn-item refusal leaves the previous cast's value in place.
    /// </summary>
    public static EnchantResult LastResult { get; private set; }

    public static SkillEffectEntry ArmourEntry => new SkillEffectEntry
    {
        Name   = ArmourSkill,
        Effect = attempt => Cast(attempt, armour: true),
    };

    public static SkillEffectEntry WeaponEntry => new SkillEffectEntry
    {
        Name   = WeaponSkill,
        Effect = attempt => Cast(attempt, armour: false),
    };

    /// <summary>
    /// The chance that this item refuses the enchantment, so <i>low is good</i>.
    /// </summary>
    public static int FailureChance(Item item, int level, bool armour)
    {
        // A missing item gets the worst chance instead of a computed one.
        if (item == null) return FailCeiling;

        int result = BaseFail;

        foreach (ItemModifier modifier in item.EffectiveModifiers)
        {
            // Armour counts only AC modifiers as its own. A weapon counts both hit roll and damage
            // roll, so one weapon can have two such modifiers.
            bool enchanted = armour
                ? modifier.Location == ApplyLocation.Ac
                : modifier.Location == ApplyLocation.HitRoll || modifier.Location == ApplyLocation.DamRoll;

            if (enchanted)
            {
                int weight = armour ? 5 : 2;
                // The modifier is squared, so -3 and +3 cost the same. For example, a weapon with
                // +3 hit and +3 damage gives 25 + 2*9 + 2*9 = 61.
                result += weight * modifier.Modifier * modifier.Modifier;
            }
            else
            {
                result += UnrelatedAffectCost;
            }
        }

        // Each caster level takes one point off. The weapon above, with one unrelated modifier
        // (+20), cast at level 20, gives 81 - 20 = 61.
        result -= level;

        if ((item.EffectiveExtraFlags & ItemExtraFlags.Bless) != 0) result -= 15;
        if ((item.EffectiveExtraFlags & ItemExtraFlags.Glow) != 0) result -= 5;

        // The clamp applies last. Armour with AC -2, cast at level 30 and blessed, works out to 25
        // + 20 - 30 - 15 = 0 and returns 5.
        if (result < FailFloor) return FailFloor;
        if (result > FailCeiling) return FailCeiling;

        return result;
    }

    private static SkillOutcome Cast(SkillAttempt attempt, bool armour)
    {
        SkillOutcome outcome = SkillOutcomes.New();
        Character caster = attempt.User;
        Item item = attempt.TargetItem;

        if (caster == null || attempt.Random == null) return outcome;

        if (item == null || item.Template == null)
        {
            outcome.Messages.Add(To(caster, armour ? NotArmour : NotWeapon));
            return outcome;
        }

        ItemType wanted = armour ? ItemType.Armor : ItemType.Weapon;
        if (item.Type != wanted)
        {
            outcome.Messages.Add(To(caster, armour ? NotArmour : NotWeapon));
            return outcome;
        }

        // A worn item cannot be enchanted.
        if (item.IsWorn)
        {
            outcome.Messages.Add(To(caster, MustBeCarried));
            return outcome;
        }

        LastResult = EnchantResult.NothingHappened;
        int failChance = FailureChance(item, attempt.Level, armour);
        int result = attempt.Random.Percent();

        // The bands use integer division. With failChance 45, a roll under 9 evaporates the item,
        // under 15 disenchants it, up to 45 does nothing, and above 45 improves it.
        if (result < failChance / 5) return Evaporate(outcome, caster, item);

        if (result < failChance / 3) return Disenchant(outcome, caster, item);

        if (result <= failChance)
        {
            outcome.Messages.Add(To(caster, NothingSeemed));
            return outcome;
        }

        return Improve(outcome, caster, item, attempt.Level, armour, result);
    }

    private static SkillOutcome Evaporate(SkillOutcome outcome, Character caster, Item item)
    {
        outcome.Messages.Add(To(caster, string.Format(Evaporates, item.ShortDescription)));
        // The item is removed from the caster's inventory. Succeeded stays false.
        caster.Inventory.Remove(item);
        LastResult = EnchantResult.Evaporated;
        return outcome;
    }

    private static SkillOutcome Disenchant(SkillOutcome outcome, Character caster, Item item)
    {
        outcome.Messages.Add(To(caster, string.Format(GlowsThenFades, item.ShortDescription)));

        // The item gets its own copy before its own modifiers and extra flags are emptied. This
        // also drops any Magic, Glow or Bless flag set there.
        item.MakeOwnCopy();
        item.OwnModifiers.Clear();
        item.OwnExtraFlags = ItemExtraFlags.None;

        LastResult = EnchantResult.Disenchanted;
        return outcome;
    }

    private static SkillOutcome Improve(SkillOutcome outcome, Character caster, Item item, int level, bool armour, int result)
    {
        item.MakeOwnCopy();

        // A high roll gives the double effect. At level 50 the threshold is 90 - 10 = 80, so rolls
        // of 81 and up are brilliant.
        bool brilliant = result > 90 - level / 5;

        // Armour moves AC down and weapons move hit and damage up, by 1, or by 2 when brilliant.
        int shift = armour ? -1 : 1;
        if (brilliant) shift *= 2;

        outcome.Messages.Add(To(caster, string.Format(brilliant ? BrilliantGold : GoldAura, item.ShortDescription)));

        item.OwnExtraFlags |= ItemExtraFlags.Magic;
        if (brilliant) item.OwnExtraFlags |= ItemExtraFlags.Glow;

        // The item gains a level, capped at 70.
        if (item.Level < LevelHero) item.Level = Math.Min(70, item.Level + 1);

        if (armour)
        {
            Bump(item, ApplyLocation.Ac, shift);
        }
        else
        {
            Bump(item, ApplyLocation.HitRoll, shift);
            Bump(item, ApplyLocation.DamRoll, shift);
        }

        outcome.Succeeded = true;
        LastResult = brilliant ? EnchantResult.Exceptional : EnchantResult.Enchanted;
        return outcome;
    }

    /// <summary>
    /// Adds to the first modifier at the given location, or adds a new modifier there
    /// when the item has none.
    /// </summary>
    private static void Bump(Item item, ApplyLocation location, int added)
    {
        // Only the first own modifier at the location is changed. It is replaced by a new modifier
        // that holds the sum.
        for (int i = 0; i < item.OwnModifiers.Count; i++)
        {
            if (item.OwnModifiers[i].Location != location) continue;

            item.OwnModifiers[i] = new ItemModifier(location, item.OwnModifiers[i].Modifier + added);
            return;
        }

        item.OwnModifiers.Add(new ItemModifier(location, added));
    }

    private static AddressedMessage To(Character who, string line)
    {
        return new AddressedMessage(who, GameMessage.System(line));
    }
}
