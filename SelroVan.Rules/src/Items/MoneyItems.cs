/*
 * Registers the five coin templates Money.Create chooses from: single silver, single gold, a gold
 * pile, a silver pile and a mixed pile. All of them are takeable money items of weight 10, and any
 * template already at one of these vnums is kept.
 */
namespace SelroVan.Rules.Items
{
    public static class MoneyItems
    {
        public const int SilverOneVnum = 1;
        public const int GoldOneVnum = 2;
        public const int GoldSomeVnum = 3;
        public const int SilverSomeVnum = 4;
        public const int CoinsVnum = 5;

        public static void RegisterAll()
        {
            Register(
                SilverOneVnum,
                "coin silver gcash",
                "a silver coin",
                "silver");

            Register(
                GoldOneVnum,
                "coin gold gcash",
                "a gold coin",
                "gold");

            // Money.Describe fills the "%d" in this description and the next two with the coin
            // counts. The mixed pile must keep its two placeholders in silver-then-gold order to
            // match Money.Create.
            Register(
                GoldSomeVnum,
                "coins gold gcash",
                "%d gold coins",
                "gold");

            Register(
                SilverSomeVnum,
                "coins silver gcash",
                "%d silver coins",
                "silver");

            Register(
                CoinsVnum,
                "coins silver gold gcash",
                "%d silver coins and %d gold coins",
                "gold");
        }

        private static void Register(
            int vnum,
            string name,
            string shortDescription,
            string material)
        {
            if (ItemCatalog.TryGet(vnum, out _)) return;

            ItemCatalog.Register(new ItemTemplate
            {
                Vnum = vnum,
                Name = name,
                ShortDescription = shortDescription,
                Type = ItemType.Money,
                WearFlags = SelroVan.Rules.Flags.WearFlags.Take,
                Level = 0,
                Weight = 10,
                Cost = 0,
                Condition = 100
            });
        }
    }
}
