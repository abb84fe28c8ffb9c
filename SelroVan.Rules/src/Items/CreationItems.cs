/*
 * Registers three creation templates in ItemCatalog, each only when its vnum is absent. Calling
 * RegisterAll again keeps any existing template and adds no duplicates.
 */
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Items
{
    /// <summary>
    /// The creation-skill templates: a floating disc that is a
    /// <see cref="ItemType.Container"/>, a Magic Mushroom to eat, and a
    /// magical spring to drink from, registered when the catalog lacks them.
    /// </summary>
    public static class CreationItems
    {
        /// <summary>
        /// The vnums the three templates are registered under and checked by.
        /// </summary>
        public const int DiscVnum = 23;
        public const int MushroomVnum = 20;
        public const int SpringVnum = 22;

        /// <summary>
        /// CapacityPerLevel also sets the mushroom's weight below, so changing it changes that
        /// weight too.
        /// </summary>
        public const int CapacityPerLevel = 10;
        public const int MaxItemPerLevel = 5;

        public static void RegisterAll()
        {
            if (!ItemCatalog.TryGet(DiscVnum, out _))
            {
                // The disc is a container with zero capacity and a zero per-item ceiling in the
                // template. Its weight multiplier of 100 counts held items at full weight.
                // RotDeath means Corpse gives it a decay timer of 5 to 10 when it goes into its
                // owner's corpse.
                ItemCatalog.Register(new ItemTemplate
                {
                    Vnum = DiscVnum,
                    Name = "disc disk floating black",
                    ShortDescription = "a floating disc",
                    Type = ItemType.Container,
                    WearFlags = WearFlags.Take | WearFlags.WearFloat,
                    ExtraFlags = ItemExtraFlags.Magic | ItemExtraFlags.NoRemove | ItemExtraFlags.RotDeath
                        | ItemExtraFlags.MeltDrop | ItemExtraFlags.BurnProof | ItemExtraFlags.NoUncurse,
                    ContainerFlags = ContainerFlags.PutOn,
                    Capacity = 0,
                    MaxItemWeight = 0,
                    WeightMultiplier = 100,
                    Level = 0,
                    Weight = 0,
                    Cost = 0,
                    Condition = 100,
                });
            }

            if (!ItemCatalog.TryGet(MushroomVnum, out _))
            {
                // Eating the mushroom gives a player 8 fullness and 8 nourishment through
                // ConsumeVerbs.Eat.
                ItemCatalog.Register(new ItemTemplate
                {
                    Vnum = MushroomVnum,
                    Name = "mushroom",
                    ShortDescription = "a Magic Mushroom",
                    Type = ItemType.Food,
                    WearFlags = WearFlags.Take,
                    FullHours = 8,
                    NourishHours = 8,
                    Level = 0,
                    Weight = CapacityPerLevel,
                    Cost = 0,
                    Condition = 100,
                });
            }

            if (!ItemCatalog.TryGet(SpringVnum, out _))
            {
                // As a fountain, the spring is what a bare drink finds when it is the first
                // fountain on the ground. Its LiquidCapacity above zero means each drink takes the
                // full fountain amount from its LiquidAmount.
                ItemCatalog.Register(new ItemTemplate
                {
                    Vnum = SpringVnum,
                    Name = "spring",
                    ShortDescription = "a magical spring",
                    Type = ItemType.Fountain,
                    ExtraFlags = ItemExtraFlags.Magic,
                    WearFlags = WearFlags.None,
                    LiquidCapacity = 100000,
                    LiquidAmount = 100000,
                    LiquidName = "water",
                    Level = 0,
                    Weight = 0,
                    Cost = 0,
                    Condition = 100,
                });
            }
        }
    }
}
