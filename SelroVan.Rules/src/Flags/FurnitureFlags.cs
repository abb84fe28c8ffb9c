/*
 * Flags for the ways furniture can be used, such as standing, sitting, resting or sleeping at, on
 * or in it, and putting things at, on, in or inside it.
 */
using System;

namespace SelroVan.Rules.Flags
{
    /// <summary>
    /// Each value is a separate power of two, so uses combine with OR: SitOn | RestOn is 144.
    /// </summary>
    [Flags]
    public enum FurnitureFlags
    {
        None = 0,
        StandAt = 1,
        StandOn = 2,
        StandIn = 4,
        SitAt = 8,
        SitOn = 16,
        SitIn = 32,
        RestAt = 64,
        RestOn = 128,
        RestIn = 256,
        SleepAt = 512,
        SleepOn = 1024,
        SleepIn = 2048,
        PutAt = 4096,
        PutOn = 8192,
        PutIn = 16384,
        PutInside = 32768,
    }
}
