/*
 * Adds catalog templates for the light ball and the dark ball, each a takeable, weightless item
 * with 999 light hours, so Light.IsLit treats it as lit.
 */
namespace SelroVan.Rules.Items
{
    public static class LightItems
    {
        public static void RegisterAll()
        {
            Register(
                Light.LightBallVnum,
                ItemType.Light,
                "ball light",
                "a bright ball of light");

            Register(
                Light.DarkBallVnum,
                ItemType.Dark,
                "ball dark",
                "a ball of darkness");
        }

        private static void Register(
            int vnum,
            ItemType type,
            string name,
            string shortDescription)
        {
            // A template already at this vnum wins, so repeating RegisterAll changes nothing.
            if (ItemCatalog.TryGet(vnum, out _)) return;

            ItemCatalog.Register(new ItemTemplate
            {
                Vnum = vnum,
                Name = name,
                ShortDescription = shortDescription,
                Type = type,
                WearFlags = SelroVan.Rules.Flags.WearFlags.Take,
                LightHours = 999,
                Level = 0,
                Weight = 0,
                Cost = 0,
                Condition = 100
            });
        }
    }
}
