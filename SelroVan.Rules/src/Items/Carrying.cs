/*
 * Works out how many things and how much weight a character may carry, and measures its current
 * load through Containers.Number and Containers.Weight. CanCarry checks that the load plus the new
 * thing stays within both limits. TryTake calls CanCarry before lifting an item out of its
 * container into the inventory. A null character gets zero limits and false answers.
 */
using SelroVan.Rules.Progression;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Items
{
    /// <summary>
    /// Carry limits: how many things and how much weight a character may
    /// carry, what it already carries, and taking an item into the inventory.
    /// </summary>
    public static class Carrying
    {
        /// <summary>
        /// Also the number of wear locations that the wear-slot loops walk, from 0 to 19.
        /// </summary>
        public const int MaxWear = 20;

        /// <summary>
        /// Player characters above Character.MortalMaxLevel get these fixed limits instead of the
        /// stat formulas. NPCs never do, whatever their level.
        /// </summary>
        public const int StaffCarryCount = 1000;
        public const int StaffCarryWeight = 10_000_000;

        /// <summary>canCarryN.</summary>
        public static int MaxCount(Character character)
        {
            if (character == null)
            {
                return 0;
            }
            if (!character.IsNpc && character.Level > Character.MortalMaxLevel)
            {
                return StaffCarryCount;
            }
            // Dexterity counts twice and level once, on top of the wear-slot count: dexterity 15
            // at level 10 gives 20 + 30 + 10 = 60 things.
            return MaxWear + 2 * character.CurrentStat(Stat.Dexterity) + character.Level;
        }

        /// <summary>canCarryW.</summary>
        public static int MaxWeight(Character character)
        {
            if (character == null)
            {
                return 0;
            }
            if (!character.IsNpc && character.Level > Character.MortalMaxLevel)
            {
                return StaffCarryWeight;
            }
            int strength = character.CurrentStat(Stat.Strength);
            // Strength is clamped to a valid table index before its carry bonus is read. A bonus
            // of 100 at level 10 gives 1000 + 250 = 1250.
            int bonus = AttributeBonusTables.StrApp[AttributeBonusTables.ClampIndex(strength)].carryCapacity;
            return bonus * 10 + character.Level * 25;
        }

        /// <summary>How many things the character carries in its inventory.</summary>
        public static int CarriedCount(Character character)
        {
            if (character == null)
            {
                return 0;
            }
            int count = 0;
            // Containers, money, gems and jewelry add only what they hold, so a bag holding five
            // items counts as five.
            character.Inventory.ForEach(item => count += Containers.Number(item));
            return count;
        }

        /// <summary>What the character is already carrying: worn plus carried, money included.</summary>
        public static int CarriedWeight(Character character)
        {
            if (character == null)
            {
                return 0;
            }
            int weight = 0;
            character.Inventory.ForEach(item => weight += Containers.Weight(item));
            for (int location = 0; location < MaxWear; location++)
            {
                Item worn = character.WornAt((WearLocation)location);
                if (worn != null)
                {
                    weight += Containers.Weight(worn);
                }
            }
            // Money has weight too, by integer division: 250 silver and 10 gold add 25 + 4 = 29.
            return weight + (int)(character.Silver / 10) + (int)(character.Gold * 2 / 5);
        }

        public static bool CanCarry(Character character, ItemTemplate template)
        {
            if (character == null || template == null)
            {
                return false;
            }
            // A template stands for one new, empty item, so it adds 1 to the count and only its
            // own weight.
            if (CarriedCount(character) + 1 > MaxCount(character))
            {
                return false;
            }
            return CarriedWeight(character) + template.Weight <= MaxWeight(character);
        }

        public static bool CanCarry(Character character, Item item)
        {
            if (character == null || item == null)
            {
                return false;
            }
            if (CarriedCount(character) + Containers.Number(item) > MaxCount(character))
            {
                return false;
            }
            return CarriedWeight(character) + Containers.Weight(item) <= MaxWeight(character);
        }

        /// <summary>get_obj: leave the container, add to the inventory.</summary>
        public static bool TryTake(Character character, Item item)
        {
            if (character == null || item == null)
            {
                return false;
            }
            if (!CanCarry(character, item))
            {
                return false;
            }
            // If the item is in no container, TakeOut returns false and the item is still added.
            Containers.TakeOut(item);
            character.Inventory.Add(item);
            return true;
        }
    }
}
