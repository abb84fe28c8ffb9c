/*
 * World is 0, so an unset BotSpread field or default(BotSpread) reads as World.
 */
namespace SelroVan.Persistence
{
    public enum BotSpread
    {
        World = 0,

        Cluster = 1,
    }
}
