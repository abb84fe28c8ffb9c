using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Items
{
    /// <summary>
    /// The two corpse templates, one for NPCs and one for players,
    /// registered when the catalog lacks them.
    /// </summary>
    public static class CorpseItems
    {
        /// <summary>
        /// These numbers must not clash with other templates. RegisterAll adds a corpse template
        /// only where its number is free.
        /// </summary>
        public const int NpcCorpseVnum = 10;
        public const int PcCorpseVnum = 11;

        /// <summary>The token in a corpse's short description replaced by the victim's name.</summary>
        public const string NameSubstitution = "%s";

        public static void RegisterAll()
        {
            // An existing entry with this number is kept as it is, and no default is registered
            // over it.
            if (!ItemCatalog.TryGet(NpcCorpseVnum, out _))
            {
                ItemCatalog.Register(NpcCorpse());
            }
            if (!ItemCatalog.TryGet(PcCorpseVnum, out _))
            {
                ItemCatalog.Register(PcCorpse());
            }
        }

        /// <summary>The template an NPC's corpse is made from.</summary>
        private static ItemTemplate NpcCorpse()
        {
            return new ItemTemplate
            {
                Vnum = NpcCorpseVnum,
                Name = "corpse",
                ShortDescription = "the corpse of %s",
                Type = ItemType.CorpseNpc,
                ExtraFlags = ItemExtraFlags.None,
                WearFlags = WearFlags.Take,
                Level = 0,
                Weight = 1000,
                Cost = 0,
                Condition = 25,
            };
        }

        /// <summary>The template a player's corpse is made from; it is never purged.</summary>
        private static ItemTemplate PcCorpse()
        {
            return new ItemTemplate
            {
                Vnum = PcCorpseVnum,
                Name = "corpse",
                ShortDescription = "the corpse of %s",
                Type = ItemType.CorpsePc,
                ExtraFlags = ItemExtraFlags.NoPurge,
                WearFlags = WearFlags.Take,
                Level = 0,
                Weight = 1000,
                Cost = 0,
                Condition = 25,
            };
        }
    }
}
