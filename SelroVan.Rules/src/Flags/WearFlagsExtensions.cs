/*
 * Maps wear flags to a kingdom, testing Tier, then Kael, then Ud, so the first set wins; otherwise
 * None.
 */
using System;

namespace SelroVan.Rules.Flags
{
    public static class WearFlagsExtensions
    {
        public static Kingdom ToKingdom(this WearFlags flags)
        {
            if ((flags & WearFlags.Tier) != 0) return Kingdom.Tier;
            if ((flags & WearFlags.Kael) != 0) return Kingdom.Kael;
            if ((flags & WearFlags.Ud) != 0) return Kingdom.Undermountain;
            return Kingdom.None;
        }
    }
}
