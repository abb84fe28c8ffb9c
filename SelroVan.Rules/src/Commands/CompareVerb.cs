/*
 * Compares two items the actor holds and returns one rendered message. If no second item is named,
 * it takes the first worn item of the same type whose wear flags share a bit with the first
 * item's, ignoring Take. Weapons are ranked by WeaponValue and armour by ArmourValue. Any other
 * type, or two items of different types, gives the cannot-compare message. Every message goes
 * through Act.Render with both items passed alongside templates that use $p and $P.
 */
using System;
using SelroVan.Rules.Admin;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;

namespace SelroVan.Rules.Commands
{
    public static class CompareVerb
    {
        public const string CompareWhat = "Compare what to what?";
        public const string NoSuchItem = "You do not have that item.";
        public const string NothingComparable = "You aren't wearing anything comparable.";
        public const string ToItself = "You compare $p to itself.  It looks about the same.";
        public const string CannotCompare = "You can't compare $p and $P.";
        public const string AboutTheSame = "$p and $P look about the same.";
        public const string Better = "$p looks better than $P.";
        public const string Worse = "$p looks worse than $P.";

        /// <summary>
        /// A null actor gives null. secondNamed separates "no second item given", which falls back
        /// to a worn counterpart, from "named but not found", which gives NoSuchItem.
        /// </summary>
        public static string Compare(Character actor, Item first, Item second, bool secondNamed)
        {
            if (actor == null) { return null; }
            if (first == null) { return NoSuchItem; }

            if (!secondNamed)
            {
                second = WornCounterpart(actor, first);
                if (second == null) { return NothingComparable; }
            }
            else if (second == null)
            {
                return NoSuchItem;
            }

            string template;
            // The identity test comes before the type test, so comparing an item with itself never
            // reaches the value functions.
            if (ReferenceEquals(first, second))
            {
                template = ToItself;
            }
            else if (first.Type != second.Type)
            {
                template = CannotCompare;
            }
            else
            {
                int left, right;
                switch (first.Type)
                {
                    case ItemType.Weapon:
                        left = WeaponValue(first);
                        right = WeaponValue(second);
                        break;
                    case ItemType.Armor:
                        left = ArmourValue(first);
                        right = ArmourValue(second);
                        break;
                    default:
                        // Only weapons and armour have a value. Other types return here, before
                        // the unassigned left and right would be compared.
                        return Act.Render(CannotCompare, actor, null, actor, null, null, first, second);
                }

                // For example, left 14 and right 12 gives Better; equal values give AboutTheSame.
                template = left == right ? AboutTheSame
                         : left > right  ? Better
                         :                 Worse;
            }

            return Act.Render(template, actor, null, actor, null, null, first, second);
        }

        public static int ArmourValue(Item item)
        {
            // Needs at least three entries in ArmourValues. Values 3, 4 and 5 give 12.
            return item.Template.ArmourValues[0]
                 + item.Template.ArmourValues[1]
                 + item.Template.ArmourValues[2];
        }

        public static int WeaponValue(Item item)
        {
            // For 2 dice of size 6: (1 + 6) * 2 = 14, which is twice the average total of 7. The
            // ranking is the same as ranking by average damage.
            return (1 + item.Template.DiceSize) * item.Template.DiceNumber;
        }

        public static Item WornCounterpart(Character actor, Item item)
        {
            // Take is masked out so that a flag most carried items share cannot make an unrelated
            // worn item match.
            WearFlags wearable = item.Template.WearFlags &
                                 ~WearFlags.Take;

            // Wear locations are scanned from index 0 upward, and the first item that passes every
            // check is returned.
            for (int i = 0; i < Carrying.MaxWear; i++)
            {
                Item worn = actor.WornAt((WearLocation)i);
                // Skips empty slots and the item itself, so a worn first item is not paired with
                // itself.
                if (worn == null || ReferenceEquals(worn, item)) { continue; }
                if (worn.Type != item.Type) { continue; }
                if ((worn.Template.WearFlags & wearable) == 0) { continue; }

                return worn;
            }

            return null;
        }
    }
}
