/*
 * Converts a Kingdom value to its KingdomFlags member, pairing Tier, Kael and Undermountain by
 * name.
 */
namespace SelroVan.Rules
{
    public static class KingdomExtensions
    {
        /// <summary>
        /// Any other kingdom, Kingdom.None included, falls to KingdomFlags.None.
        /// </summary>
        public static KingdomFlags ToFlag(this Kingdom kingdom) => kingdom switch
        {
            Kingdom.Tier => KingdomFlags.Tier,
            Kingdom.Kael => KingdomFlags.Kael,
            Kingdom.Undermountain => KingdomFlags.Undermountain,
            _ => KingdomFlags.None,
        };
    }
}
