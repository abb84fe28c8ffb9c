/*
 * Kingdom numbers the sides 0 to 2, with None as -1; KingdomFlags gives each side one bit, and All
 * combines them.
 */
using System;

namespace SelroVan.Rules
{
    public enum Kingdom
    {
        None = -1,
        Tier = 0,
        Kael = 1,
        Undermountain = 2,
    }

    [Flags]
    public enum KingdomFlags
    {
        None = 0,
        Tier = 1 << 0,
        Kael = 1 << 1,
        Undermountain = 1 << 2,
        All = Tier | Kael | Undermountain,
    }
}
