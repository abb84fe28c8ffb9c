using System;

namespace SelroVan.Rules.Areas
{
    /// <summary>
    /// A room's bits as its area file writes them, one flag letter each (A is bit 0).
    /// <c>RoomData.RoomFlags</c> holds the raw value; callers cast it to this.
    /// </summary>
    [Flags]
    public enum RoomFlags
    {
        None = 0,
        Dark = 1 << 0,           // A
        /// <summary>No mobile wanders in.</summary>
        NoMob = 1 << 2,          // C
        /// <summary>Out of the weather and the sun.</summary>
        Indoors = 1 << 3,        // D
        /// <summary>Room for two at most.</summary>
        Private = 1 << 9,        // J
        /// <summary>No fighting.</summary>
        Safe = 1 << 10,          // K
        /// <summary>Room for one.</summary>
        Solitary = 1 << 11,      // L
        /// <summary>Recall and summoning do not work here.</summary>
        NoRecall = 1 << 13,      // N
        ImpOnly = 1 << 14,       // O
        GodsOnly = 1 << 15,      // P
        HeroesOnly = 1 << 16,    // Q
        NewbiesOnly = 1 << 17,   // R
        /// <summary>The law keeps the peace here.</summary>
        Law = 1 << 18,           // S
    }
}
