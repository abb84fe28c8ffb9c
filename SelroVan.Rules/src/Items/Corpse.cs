using SelroVan.Rules.Flags;
using SelroVan.Rules.Progression;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Items
{
    /// <summary>
    /// The corpse left at a death: made from the NPC or PC corpse template,
    /// given a decay timer, a level, an owner and a name, and filled with
    /// the victim's belongings.
    /// </summary>
    public static class Corpse
    {
        /// <summary>
        /// A PC victim at or above this level always leaves a corpse; it is
        /// also the lowest level that carries a title.
        /// </summary>
        public const int ProtectedBelowLevel = 50;

        /// <summary>How far a killer's level may lie above a lower PC victim's and still leave a corpse.</summary>
        public const int GankMargin = 10;

        /// <summary>
        /// Build the corpse for <paramref name="victim"/> killed by
        /// <paramref name="killer"/> (null for a death with no attacker)
        /// and fill it with the victim's belongings; an NPC's money goes in
        /// as a pile of coins. Null when nothing is left behind: no die was
        /// given, <see cref="Deserves"/> turns the kill down, or there is no
        /// corpse template.
        /// </summary>
        /// <param name="random">Rolls the decay timers of the corpse and of what it holds.</param>
        public static Item Make(Character victim, Character killer, IRandomSource random)
        {
            // Without a random source no timers could be rolled, so no corpse is made.
            if (victim == null || random == null)
            {
                return null;
            }

            bool nonPlayer = victim.IsNpc;
            // Only PC victims go through the gank ladder. NPC victims always qualify.
            if (!nonPlayer && !Deserves(victim, killer))
            {
                return null;
            }

            Item corpse = ItemCatalog.Create(nonPlayer ? CorpseItems.NpcCorpseVnum : CorpseItems.PcCorpseVnum);
            if (corpse == null)
            {
                return null;
            }

            // Decay timers: 3..6 for an NPC corpse and 25..40 for a PC corpse, as dealt by Range.
            corpse.Timer = nonPlayer ? random.Range(3, 6) : random.Range(25, 40);

            if (nonPlayer)
            {
                // Only an NPC's money goes into the corpse. A PC's gold and silver stay on the
                // character.
                if (victim.Gold > 0 || victim.Silver > 0)
                {
                    // Coins are cast to int here, so this relies on the totals fitting in an int.
                    Item money = Money.Create((int)victim.Gold, (int)victim.Silver);
                    if (money != null)
                    {
                        // The victim's money is cleared only once the pile exists. If no pile can
                        // be made, the coins stay on the victim.
                        Containers.PutIn(money, corpse);
                        victim.Gold = 0;
                        victim.Silver = 0;
                    }
                }
            }

            corpse.Level = victim.Level;

            // A PC corpse is owned by the victim's name. NPC corpses have no owner.
            corpse.Owner = nonPlayer || IsClan(victim) ? null : victim.Name;
            corpse.ShortDescriptionOverride = Describe(
                corpse.Template.ShortDescription, NameFor(victim, killer));

            // Belongings go in last, after the name and owner are set. MoveBelongings also strips
            // the victim's equipment.
            MoveBelongings(victim, corpse, random);

            return corpse;
        }

        /// <summary>
        /// The gank-protection ladder as a predicate. NPC victims always
        /// leave a corpse; a PC victim always leaves one at or above
        /// <see cref="ProtectedBelowLevel"/> or as a remort; below that the
        /// attacker must sit within GankMargin. A null or NPC killer always
        /// qualifies.
        /// </summary>
        public static bool Deserves(Character victim, Character killer)
        {
            if (victim == null)
            {
                return false;
            }
            // The checks run in order: any death without a player killer qualifies before levels
            // are looked at.
            if (killer == null || killer.IsNpc || victim.IsNpc)
            {
                return true;
            }
            if (victim.Level >= ProtectedBelowLevel)
            {
                return true;
            }
            if (IsRemort(victim))
            {
                return true;
            }
            // For example, a level 20 victim leaves a corpse when killed by level 30, but not by
            // level 31.
            return killer.Level <= victim.Level + GankMargin;
        }

        /// <summary>
        /// The name the corpse's short description carries: the victim's
        /// own name, or its title when a player of another kingdom made the
        /// kill.
        /// </summary>
        public static string NameFor(Character victim, Character killer)
        {
            if (victim == null)
            {
                return "someone";
            }
            if (victim.IsNpc)
            {
                return victim.Name;
            }
            // A same-kingdom kill shows the plain name. Only a player of another kingdom sees the
            // title.
            if (killer == null || killer.IsNpc || killer.Kingdom == victim.Kingdom)
            {
                return victim.Name;
            }
            return Title(victim);
        }

        /// <summary>
        /// The rank header written into a PC's corpse: "Lord", "Lady",
        /// "Master", "Mistress", "Duke", "Duchess", "Baron", "Baroness",
        /// "Legendary" or "Immortal", falling through to "a " and the race
        /// name.
        /// </summary>
        public static string Title(Character victim)
        {
            if (victim == null)
            {
                return "someone";
            }
            // Any sex other than Female takes the male words.
            bool male = victim.Sex != Sex.Female;

            // These checks go from the highest level down, so each band takes only the levels
            // above the next. Below 50 the race name is used instead of the player's name.
            if (victim.Level > 100)
            {
                return "Immortal " + victim.Name;
            }
            if (victim.Level >= 61)
            {
                return (male ? "Lord" : "Lady") + " " + victim.Name;
            }
            if (victim.Level >= 59)
            {
                return (male ? "Master" : "Mistress") + " " + victim.Name;
            }
            if (victim.Level >= 57)
            {
                return (male ? "Duke" : "Duchess") + " " + victim.Name;
            }
            if (victim.Level >= 55)
            {
                return (male ? "Baron" : "Baroness") + " " + victim.Name;
            }
            if (victim.Level >= ProtectedBelowLevel)
            {
                return "Legendary " + victim.Name;
            }
            return "a " + RaceNameOf(victim);
        }

        /// <summary>
        /// The "%s"→name substitution every corpse's short description is
        /// stored with ("the corpse of %s"). An empty template yields the
        /// name outright.
        /// </summary>
        public static string Describe(string template, string name)
        {
            if (string.IsNullOrEmpty(template))
            {
                return name ?? "";
            }
            // Every "%s" in the template is replaced, not only the first.
            return template.Replace(CorpseItems.NameSubstitution, name ?? "someone");
        }

        /// <summary>
        /// Equipment comes off first, then everything the victim carried or
        /// wore goes into the corpse, except what is marked inventory-only.
        /// Potions, scrolls and items that rot at death get a decay timer.
        /// </summary>
        private static void MoveBelongings(Character victim, Item corpse, IRandomSource random)
        {
            // Equipment is removed before the items are gathered, so worn items leave through
            // Equipment.Remove first.
            for (int location = 0; location < Carrying.MaxWear; location++)
            {
                Item worn = victim.WornAt((WearLocation)location);
                if (worn != null)
                {
                    Equipment.Remove(victim, worn);
                }
            }

            foreach (Item item in Belongings(victim))
            {
                // Inventory-only items are skipped here but lost anyway, because the inventory is
                // cleared below.
                if ((item.Template.ExtraFlags & ItemExtraFlags.Inventory) != 0)
                {
                    continue;
                }

                if (item.Template.Type == ItemType.Potion)
                {
                    item.Timer = random.Range(500, 1000);
                }
                if (item.Template.Type == ItemType.Scroll)
                {
                    item.Timer = random.Range(1000, 2500);
                }
                // RotDeath is checked last, so it replaces a potion or scroll timer with 5..10.
                if ((item.Template.ExtraFlags & ItemExtraFlags.RotDeath) != 0)
                {
                    item.Timer = random.Range(5, 10);
                }

                item.WornAt = WearLocation.None;
                Containers.PutIn(item, corpse);
            }

            // Only the inventory list is cleared. Items already moved are in the corpse.
            victim.Inventory.Clear();
            Equipment.Recompute(victim);
        }

        /// <summary>inventory first, then whatever is still worn.</summary>
        private static System.Collections.Generic.List<Item> Belongings(Character victim)
        {
            var belongings = new System.Collections.Generic.List<Item>(victim.Inventory);
            for (int location = 0; location < Carrying.MaxWear; location++)
            {
                Item worn = victim.WornAt((WearLocation)location);
                // The Contains check stops an item that is both carried and worn from going into
                // the corpse twice.
                if (worn != null && !belongings.Contains(worn))
                {
                    belongings.Add(worn);
                }
            }
            return belongings;
        }

        /// <summary>Whether the character belongs to a clan; no clans are kept, so never.</summary>
        private static bool IsClan(Character character)
        {
            return false;
        }

        /// <summary>A player whose race is a remort race.</summary>
        private static bool IsRemort(Character victim)
        {
            return victim != null
                && RaceTable.TryGetPlayerRace(victim.RaceName, out PlayerRaceInfo race)
                && race.IsRemort;
        }

        /// <summary>The race name for an untitled corpse; human when unnamed.</summary>
        private static string RaceNameOf(Character victim)
        {
            return !string.IsNullOrEmpty(victim.RaceName) ? victim.RaceName : "human";
        }
    }
}
