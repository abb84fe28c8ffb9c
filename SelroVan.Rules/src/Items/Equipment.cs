using System.Collections.Generic;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Items
{
    /// <summary>
    /// Wearing and wielding — the rules around handler.c's equip_char, act_obj.c's wear and wield
    /// procedures, and can_use_obj (utility.c). Moves an item between a character's pack and their
    /// clothes slots, checks the object's class/kingdom/size restrictions, and recomputes the
    /// derived weapons, armour and affects.
    /// </summary>
    public static class Equipment
    {
        /// <summary>
        /// Any one of these flags makes the item usable only by a class that one of its set flags
        /// allows.
        /// </summary>
        private const WearFlags AnyClassRestriction = WearFlags.Warrior | WearFlags.MidWarrior | WearFlags.Mage | WearFlags.Healer | WearFlags.Rogue;

        private const WearFlags AnyKingdomRestriction = WearFlags.Tier | WearFlags.Kael | WearFlags.Ud;

        /// <summary>A main-hand weapon may weigh up to this many times the strength's wield capacity.</summary>
        public const int MainHandWeightMultiplier = 10;

        /// <summary>An off-hand weapon may weigh up to the main-hand limit divided by this.</summary>
        public const int OffHandWeightDivisor = 2;

        /// <summary>
        /// Which slot(s) an item wants, given its <c>WEAR_*</c> flags, in the order they are tried:
        /// fingers, neck and wrists (left/first before right/second), then body, head, legs, feet,
        /// hands, arms, shield, about-body, waist, hold and float, then both hands for a weapon.
        /// A light goes only into the light slot.
        /// </summary>
        public static IEnumerable<WearLocation> SlotsFor(ItemTemplate template)
        {
            if (template == null)
            {
                yield break;
            }
            // Light and darkness go into the light slot, not a clothes slot, whatever the
            // object's wear flags say.
            if (template.Type == ItemType.Light || template.Type == ItemType.Dark)
            {
                yield return WearLocation.Light;
                yield break;
            }

            WearFlags flags = template.WearFlags;
            if ((flags & WearFlags.Finger) != 0)
            {
                yield return WearLocation.FingerLeft;
                yield return WearLocation.FingerRight;
            }
            if ((flags & WearFlags.Neck) != 0)
            {
                yield return WearLocation.Neck1;
                yield return WearLocation.Neck2;
            }
            if ((flags & WearFlags.Wrist) != 0)
            {
                yield return WearLocation.WristLeft;
                yield return WearLocation.WristRight;
            }
            // Body comes after the adornments and before the other clothes slots.
            if ((flags & WearFlags.Body) != 0)
            {
                yield return WearLocation.Body;
            }
            if ((flags & WearFlags.Head) != 0)
            {
                yield return WearLocation.Head;
            }
            if ((flags & WearFlags.Legs) != 0)
            {
                yield return WearLocation.Legs;
            }
            if ((flags & WearFlags.Feet) != 0)
            {
                yield return WearLocation.Feet;
            }
            if ((flags & WearFlags.Hands) != 0)
            {
                yield return WearLocation.Hands;
            }
            if ((flags & WearFlags.Arms) != 0)
            {
                yield return WearLocation.Arms;
            }
            if ((flags & WearFlags.Shield) != 0)
            {
                yield return WearLocation.Shield;
            }
            if ((flags & WearFlags.About) != 0)
            {
                yield return WearLocation.About;
            }
            if ((flags & WearFlags.Waist) != 0)
            {
                yield return WearLocation.Waist;
            }
            if ((flags & WearFlags.Hold) != 0)
            {
                yield return WearLocation.Hold;
            }
            if ((flags & WearFlags.WearFloat) != 0)
            {
                yield return WearLocation.Float;
            }
            if ((flags & WearFlags.Wield) != 0)
            {
                yield return WearLocation.Wield;
                yield return WearLocation.Secondary;
            }
        }

        /// <summary>The first slot of an item's choices that's free, else the last one tried (or None).</summary>
        public static WearLocation ChooseSlot(Character character, ItemTemplate template)
        {
            WearLocation first = WearLocation.None;
            foreach (WearLocation slot in SlotsFor(template))
            {
                // Secondary is left out so that wielding fills the main hand; the off hand is only
                // reached by naming the slot.
                if (slot == WearLocation.Secondary)
                {
                    continue; // a second hand is never chosen on its own
                }
                if (first == WearLocation.None)
                {
                    first = slot;
                }
                if (character.WornAt(slot) == null)
                {
                    return slot;
                }
            }
            // Everything taken — fall back to the last slot tried other than the second hand,
            // else the first one found.
            WearLocation lastWeapon = WearLocation.None;
            // The last slot tried is chosen, so a ring with both fingers taken replaces the
            // right-hand ring rather than the left.
            foreach (WearLocation slot in SlotsFor(template))
            {
                if (slot != WearLocation.Secondary)
                {
                    lastWeapon = slot;
                }
            }
            // first is used only when every slot was Secondary, which SlotsFor never yields on its
            // own, so the result is usually the last slot.
            return lastWeapon == WearLocation.None ? first : lastWeapon;
        }

        /// <summary>can_use_obj (utility.c), minus the level-cap check.</summary>
        /// <remarks>
        /// Returns <see cref="WearError.None"/> if the item can go in that slot, else why not.
        /// Checks the slot, the class and kingdom restrictions, and the hands needed for weapons,
        /// shields and held items.
        /// </remarks>
        public static WearError CanWear(Character character, Item item, WearLocation slot)
        {
            if (character == null || item == null)
            {
                return WearError.NotHeld;
            }
            ItemTemplate template = item.Template;

            bool fitsSlot = false;
            foreach (WearLocation allowed in SlotsFor(template))
            {
                if (allowed == slot)
                {
                    fitsSlot = true;
                    break;
                }
            }
            if (!fitsSlot)
            {
                return WearError.CannotBeWornThere;
            }

            // Class — any of the flagged classes may use it; mobiles are not checked.
            if ((template.WearFlags & AnyClassRestriction) != 0 && !character.IsNpc)
            {
                bool classOk = false;
                // Every flag set on the item is checked, so an item flagged Warrior and Mage suits
                // any of the four classes they list.
                foreach ((WearFlags required, string[] classes) in ClassRestrictions)
                {
                    if ((template.WearFlags & required) == 0)
                    {
                        continue;
                    }
                    foreach (string className in classes)
                    {
                        if (string.Equals(className, character.ClassName, System.StringComparison.OrdinalIgnoreCase))
                        {
                            classOk = true;
                        }
                    }
                }
                if (!classOk)
                {
                    return WearError.WrongClass;
                }
            }

            // Kingdom of Hela, Kael, or Undermountain — mobiles are not checked.
            if ((template.WearFlags & AnyKingdomRestriction) != 0 && !character.IsNpc)
            {
                // A character of any other kingdom gets 0 and is refused every kingdom-flagged
                // item.
                WearFlags requiredKingdom = character.Kingdom == Kingdom.Tier ? WearFlags.Tier
                    : character.Kingdom == Kingdom.Kael ? WearFlags.Kael
                    : character.Kingdom == Kingdom.Undermountain ? WearFlags.Ud : 0;
                if (requiredKingdom == 0 || (template.WearFlags & requiredKingdom) == 0)
                {
                    return WearError.WrongKingdom;
                }
            }

            // A weapon needs the strength to wield it and a free hand to swing it with.
            if (slot == WearLocation.Wield)
            {
                return CanWield(character, template);
            }
            if (slot == WearLocation.Secondary)
            {
                return CanWieldOffHand(character, template);
            }
            // Shield and Hold take the off hand, so neither can go on while a second weapon is in
            // it.
            if ((slot == WearLocation.Shield || slot == WearLocation.Hold)
                && character.WornAt(WearLocation.Secondary) != null)
            {
                return WearError.ShieldWithTwoWeapons; // the off hand is taken by a second weapon
            }
            return WearError.None;
        }

        /// <summary>
        /// Can this character use something as a second (off-hand) weapon: no shield or held item
        /// in that hand, and weight at most half the character's wield capacity.
        /// </summary>
        public static WearError CanWieldOffHand(Character character, ItemTemplate template)
        {
            // The hand check applies to mobiles as well; only the weight check is skipped for
            // them.
            if (character.WornAt(WearLocation.Shield) != null || character.WornAt(WearLocation.Hold) != null)
            {
                return WearError.OffHandNeedsBothHandsFree;
            }
            if (character.IsNpc)
            {
                return WearError.None;
            }
            int strength = character.CurrentStat(Stat.Strength);
            int bonusIndex = AttributeBonusTables.ClampIndex(strength);
            int capacity = AttributeBonusTables.StrApp[bonusIndex].wieldCapacity * MainHandWeightMultiplier;
            // Integer halving: a capacity of 15 from the table allows an off-hand weight of up to 75.
            return template.Weight <= capacity / OffHandWeightDivisor ? WearError.None : WearError.TooHeavyForOffHand;
        }

        /// <summary>
        /// Can this character use something as a main-hand weapon — weight against ten times
        /// strength's wield capacity, and, for a character smaller than huge, whether a
        /// two-handed weapon has two hands to swing it with: a worn shield occupies one.
        /// </summary>
        public static WearError CanWield(Character character, ItemTemplate template)
        {
            if (character.IsNpc)
            {
                return WearError.None; // mobiles are not checked
            }
            int strength = character.CurrentStat(Stat.Strength);
            int bonusIndex = AttributeBonusTables.ClampIndex(strength);
            // A capacity of 15 from the table allows a main-hand weight of up to 150.
            int capacity = AttributeBonusTables.StrApp[bonusIndex].wieldCapacity * MainHandWeightMultiplier;
            if (template.Weight > capacity)
            {
                return WearError.TooHeavyToWield;
            }
            // Huge and larger characters may swing a two-handed weapon with a shield worn.
            if (character.Size < Size.Huge && template.IsTwoHanded
                && character.WornAt(WearLocation.Shield) != null)
            {
                return WearError.NeedsTwoHands;
            }
            return WearError.None;
        }

        /// <summary>
        /// Wears an item from the pack in the slot named, per <see cref="CanWear"/> above.
        /// Whatever was already in that slot goes back into the pack.
        /// </summary>
        public static WearError Wear(Character character, Item item, WearLocation slot)
        {
            if (character == null || item == null)
            {
                return WearError.NotHeld;
            }
            if (!character.Inventory.Contains(item))
            {
                return WearError.NotHeld;
            }
            WearError refusal = CanWear(character, item, slot);
            if (refusal != WearError.None)
            {
                return refusal;
            }
            // The old occupant goes back to the pack before the new item takes the slot, so the
            // two never share a slot.
            Item displaced = character.WornAt(slot);
            if (displaced != null)
            {
                Remove(character, displaced);
            }
            character.SetWornAt(slot, item);
            item.WornAt = slot;
            // The item leaves the pack only after CanWear has passed, so a refused item stays
            // where it was.
            character.Inventory.Remove(item);
            Recompute(character);
            return WearError.None;
        }

        /// <summary>Wears an item where it fits, per <see cref="ChooseSlot"/> above.</summary>
        public static WearError Wear(Character character, Item item)
        {
            if (character == null || item == null)
            {
                return WearError.NotHeld;
            }
            WearLocation slot = ChooseSlot(character, item.Template);
            return slot == WearLocation.None ? WearError.CannotBeWornThere : Wear(character, item, slot);
        }

        /// <summary>Takes something off and puts it back in the pack.</summary>
        public static bool Remove(Character character, Item item)
        {
            if (character == null || item == null || !item.IsWorn)
            {
                return false;
            }
            // Nothing is done unless the slot the item names really holds this item.
            if (!ReferenceEquals(character.WornAt(item.WornAt), item))
            {
                return false;
            }
            character.SetWornAt(item.WornAt, null);
            item.WornAt = WearLocation.None;
            character.Inventory.Add(item);
            Recompute(character);
            return true;
        }

        /// <summary>
        /// Recomputes <see cref="Character.MainHand"/> and <see cref="Character.OffHand"/> from
        /// whatever's currently worn — an empty hand gets <see cref="WeaponProfile.Unarmed"/> —
        /// and the shield flag, armour and affects as well.
        /// </summary>
        public static void Recompute(Character character)
        {
            if (character == null)
            {
                return;
            }
            character.MainHand = ProfileAt(character, WearLocation.Wield);
            character.OffHand = ProfileAt(character, WearLocation.Secondary);
            character.HasShield = character.WornAt(WearLocation.Shield) != null;
            RecomputeArmour(character);
            Affects.Recompute(character);
        }

        private static WeaponProfile ProfileAt(Character character, WearLocation slot)
        {
            Item item = character.WornAt(slot);
            return item == null ? WeaponProfile.Unarmed : item.Template.ToWeaponProfile();
        }

        /// <summary>
        /// What one worn item protects against in one armour category at one slot: zero for
        /// anything that isn't armour or a slot that takes no armour, double on the body, and
        /// less the more damaged the item is (a quarter, half, or all of it lost).
        /// </summary>
        public static int ApplyArmourClass(Item item, WearLocation slot, ArmorCategory category)
        {
            // null, non-armour and a zero value in this category all count as no protection.
            if (item?.Template == null)
            {
                return 0;
            }
            int whole = item.Template.Type == ItemType.Armor ? item.Template.ArmourValues[(int)category] : 0;
            if (whole == 0)
            {
                return 0;
            }
            int bonus = 0;
            // Condition at or below 0 removes all of the value (on the body, twice 8 less 8 leaves
            // 8), at or below 10 half, at or below 30 a quarter. Above 30 the value is whole. With
            // whole 8 and condition 20, the bonus is 2, so 6 off a limb or 14 off the body.
            if (item.Condition <= 0)
            {
                bonus = whole; // completely destroyed
            }
            else if (item.Condition <= 10)
            {
                bonus = whole / 2; // badly damaged
            }
            else if (item.Condition <= 30)
            {
                bonus = whole / 4; // somewhat damaged
            }
            switch (slot)
            {
                case WearLocation.Body:
                    return 2 * whole - bonus;
                case WearLocation.Neck1:
                case WearLocation.Neck2:
                case WearLocation.Head:
                case WearLocation.Legs:
                case WearLocation.Feet:
                case WearLocation.Hands:
                case WearLocation.Arms:
                case WearLocation.Shield:
                case WearLocation.About:
                case WearLocation.Waist:
                case WearLocation.WristLeft:
                case WearLocation.WristRight:
                case WearLocation.Hold:
                    return whole - bonus;
                // Fingers, light, float and the weapon slots never add armour, even when the item
                // is armour.
                default:
                    return 0;
            }
        }

        // Each armour category starts at 100 and loses what every worn item gives it.
        private static void RecomputeArmour(Character character)
        {
            // Four categories, each starting from 100 with every worn item subtracted, so a lower
            // number means better protection and can go below zero.
            for (int armour = 0; armour < 4; armour++)
            {
                int total = 100;
                for (int slot = 0; slot < Carrying.MaxWear; slot++)
                {
                    Item item = character.WornAt((WearLocation)slot);
                    if (item != null)
                    {
                        total -= ApplyArmourClass(item, (WearLocation)slot, (ArmorCategory)armour);
                    }
                }
                character.SetArmourAt((ArmorCategory)armour, total);
            }
        }

        /// <summary>Why a <see cref="WearError"/> is refused, as the wearer would read it.</summary>
        public static string Describe(WearError error)
        {
            switch (error)
            {
                case WearError.None: return "";
                case WearError.NotHeld: return "You are not carrying that.";
                case WearError.CannotBeWornThere: return "You cannot wear that there.";
                case WearError.LevelTooHigh: return "You are not experienced enough to use that.";
                case WearError.WrongClass: return "That was not made for someone of your calling.";
                case WearError.WrongKingdom: return "That belongs to another kingdom.";
                case WearError.TooHeavyToWield: return "It is too heavy for you to wield.";
                case WearError.NeedsTwoHands: return "You need two hands free for that weapon.";
                case WearError.ShieldWithTwoWeapons: return "You cannot do that while using two weapons.";
                case WearError.SlotOccupied: return "You are already wearing something there.";
                case WearError.OffHandNeedsBothHandsFree:
                    return "You cannot use a secondary weapon while using a shield or holding an item.";
                case WearError.TooHeavyForOffHand: return "That is too heavy to use as a secondary weapon.";
                default: return "You cannot use that.";
            }
        }

        // Which classes each of the "this class only" flags permits.
        private static readonly (WearFlags flag, string[] classes)[] ClassRestrictions =
        {
            (WearFlags.Warrior, new[] { "warrior", "barbarian" }),
            (WearFlags.MidWarrior, new[] { "ranger", "knight", "warlock" }),
            (WearFlags.Mage, new[] { "mage", "illusionist" }),
            (WearFlags.Healer, new[] { "cleric", "druid", "necromancer" }),
            (WearFlags.Rogue, new[] { "assassin", "bard" }),
        };
    }
}
