using System;

namespace SelroVan.Rules.Items
{
    /// <summary>
    /// An item known only by its vnum and name.
    /// </summary>
    public readonly struct UnresolvedItem
    {
        public readonly int Vnum;
        public readonly string Name;

        public UnresolvedItem(int vnum, string name)
        {
            Vnum = vnum;
            // Name is never null, so ToString needs no null check.
            Name = name ?? "";
        }

        public override string ToString()
        {
            // A vnum of zero or less is shown as "no vnum".
            return Vnum > 0 ? Name + " (vnum " + Vnum + ")" : Name + " (no vnum)";
        }
    }

    /// <summary>
    /// Item wear and tear -- the rule by which a weapon or a piece of armour wears down as it is
    /// put to use.
    ///
    /// A weapon's wear is rolled per round it is used and costs it a point of condition. Armour
    /// is tested per round too, piece by worn piece, and only a piece whose condition is above
    /// zero loses a point. When any worn armour is at or below <see cref="DegradedAt"/>, the
    /// owner's equipment is recomputed.
    /// </summary>
    public static class Wear
    {
        /// <summary>One weapon round in this many picks up wear.</summary>
        public const int WeaponChanceInN = 10;

        /// <summary>A worn piece of armour loses condition in one round in this many.</summary>
        public const int ArmourChanceInN = 20;

        /// <summary>Condition at or below which an item counts as damaged.</summary>
        public const int DegradedAt = 30;

        /// <summary>
        /// One round of the attacker's weapon being used. In one round in <see cref="WeaponChanceInN"/>
        /// the weapon loses a point of condition. Returns whether wear was applied.
        /// </summary>
        public static bool DegradeWeapon(Character attacker, IRandomSource random,
            WearLocation slot = WearLocation.Wield)
        {
            if (attacker == null || random == null)
                return false;

            Item weapon = attacker.WornAt(slot);
            // Condition never drops below zero through this method.
            if (weapon == null || weapon.Condition <= 0)
                return false;

            // Only a roll of 7 wears the weapon, so the chance holds at one in WeaponChanceInN
            // only while that is 7 or more.
            if (random.Range(1, WeaponChanceInN) != 7)
                return false;

            weapon.Condition--;
            return true;
        }

        /// <summary>
        /// One round of the defender's armour ageing: each worn piece of armour that still has
        /// condition loses a point in one round in <see cref="ArmourChanceInN"/>, and the owner's
        /// equipment is recomputed whenever a piece is at or below <see cref="DegradedAt"/>.
        /// Returns whether wear was applied.
        /// </summary>
        public static bool DegradeArmour(Character victim, IRandomSource random)
        {
            if (victim == null || random == null)
                return false;

            bool worn = false;
            bool degraded = false;
            // The armour chance constant also sets how many wear slots are walked, slots 0 to 19
            // while it is 20.
            for (int i = 0; i < ArmourChanceInN; i++)
            {
                Item item = victim.WornAt((WearLocation)i);
                if (item?.Template == null || item.Template.Type != ItemType.Armor)
                    continue;

                // The roll is made for every piece, even one already at zero, so the random stream
                // advances the same either way.
                if (random.Range(1, ArmourChanceInN) == 1 && item.Condition > 0)
                {
                    item.Condition--;
                    worn = true;
                }

                // Any piece at or below the threshold triggers a recompute, including pieces that
                // did not wear this round.
                if (item.Condition <= DegradedAt)
                    degraded = true;
            }

            // a piece is damaged, so the owner's armour is recomputed
            if (degraded)
                Equipment.Recompute(victim);

            return worn;
        }
    }
}
