/*
 * Gives starter gear from the school templates to a low-level player. Equip works through the
 * slots in order: a banner in the light slot unless the kingdom is Undermountain, a vest, a weapon
 * if nothing is wielded, then a shield unless the wielded weapon is two-handed. Each piece goes
 * through Issue, which skips slots that are already filled. Weapon names map to item vnums through
 * StarterItems and to skill names through WeaponTable.
 */
using System;
using System.Collections.Generic;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Items
{
    public static class Outfit
    {
        public const int MaxLevel = 30;
        public const string TooExperienced = "You will need to find it themselves!";
        public const string Equipped = "You have been equipped by Act of War.";
        public const string DefaultWeapon = "sword";
        /// <summary>
        /// Builds a new list from WeaponTable on each read.
        /// </summary>
        public static IReadOnlyList<string> Weapons
        {
            get
            {
                List<string> names = new List<string>(WeaponTable.All.Length);
                foreach (WeaponTypeInfo info in WeaponTable.All) names.Add(info.name);
                return names;
            }
        }
        private static readonly Dictionary<string, int> StarterItems =
            new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
            {
                { DefaultWeapon, SchoolItems.Sword },
                { "mace",   SchoolItems.Mace   },
                { "dagger", SchoolItems.Dagger },
                { "axe",    SchoolItems.Axe    },
                { "staff",  SchoolItems.Staff  },
                { "flail",  SchoolItems.Flail  },
                { "whip",   SchoolItems.Whip   },
                { "polearm",SchoolItems.Glaive }
            };

        public static int StarterItem(string weapon)
        {
            int vnum;
            // Matching ignores case. Null or unmapped names such as "spear" return 0, which Equip
            // takes as the cue to issue the default sword.
            return weapon != null && StarterItems.TryGetValue(weapon, out vnum) ? vnum : 0;
        }

        public static string SkillFor(string weapon)
        {
            if (weapon == null) return null;
            foreach (WeaponTypeInfo info in WeaponTable.All)
                if (string.Equals(info.name, weapon, StringComparison.OrdinalIgnoreCase))
                    return info.skillName;
            return null;
        }

        public static bool Equip(
            Character character,
            string weapon,
            ICollection<string> messages = null)
        {
            if (character == null) return false;

            // NPCs and characters above level 30 get nothing; level 30 itself still qualifies.
            if (character.IsNpc || character.Level > MaxLevel)
            {
                if (messages != null) messages.Add(TooExperienced);
                return false;
            }

            if (character.Kingdom != Kingdom.Undermountain)
                Issue(character, SchoolItems.Banner, WearLocation.Light);

            Issue(character, SchoolItems.Vest, WearLocation.Body);

            if (character.WornAt(WearLocation.Wield) == null)
            {
                int chosen = StarterItem(weapon);
                Issue(character, chosen != 0 ? chosen : StarterItem(DefaultWeapon),
                      WearLocation.Wield);
            }

            {
                Item wielded = character.WornAt(WearLocation.Wield);
                // The shield is still issued when nothing is wielded or the wielded item has no
                // template.
                if (wielded?.Template == null
                    || (wielded.Template.WeaponFlags & WeaponType.TwoHands) == 0)
                    Issue(character, SchoolItems.Shield, WearLocation.Shield);
            }

            if (messages != null) messages.Add(Equipped);
            // Returns true even when some Issue steps handed out nothing.
            return true;
        }

        private static void Issue(Character character, int vnum, WearLocation slot)
        {
            if (vnum == 0) return;
            if (character.WornAt(slot) != null) return;

            Item item = ItemCatalog.Create(vnum);
            if (item == null) return;

            // A zero cost makes the shop sell price for the item work out to zero.
            item.Cost = 0;
            if (!Carrying.TryTake(character, item)) return;

            // If wearing fails, the item already taken into inventory is removed again.
            if (Equipment.Wear(character, item, slot) != WearError.None)
                character.Inventory.Remove(item);
        }
    }
}
