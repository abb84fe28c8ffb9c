using System;

namespace SelroVan.Rules.Flags
{
    /// <summary>
    /// An object's extra bits, one area-file flag letter each (A is bit 0), in the order of
    /// <c>ItemExtraFlagTable</c>; X is unused, so the last two sit at Y and Z.
    /// </summary>
    [Flags]
    public enum ItemExtraFlags
    {
        None = 0,
        Glow = 1 << 0,           // A
        Hum = 1 << 1,            // B
        /// <summary>Gives no light ("dark" in an area file).</summary>
        Unglow = 1 << 2,         // C
        Lock = 1 << 3,           // D
        Evil = 1 << 4,           // E
        Invis = 1 << 5,          // F
        Magic = 1 << 6,          // G
        /// <summary>Cannot be dropped.</summary>
        NoDrop = 1 << 7,         // H
        Bless = 1 << 8,          // I
        /// <summary>Burns a good wearer.</summary>
        AntiGood = 1 << 9,       // J
        /// <summary>Burns an evil wearer.</summary>
        AntiEvil = 1 << 10,      // K
        /// <summary>Burns a neutral wearer.</summary>
        AntiNeutral = 1 << 11,   // L
        /// <summary>Cannot be taken off.</summary>
        NoRemove = 1 << 12,      // M
        /// <summary>A shopkeeper's endless stock.</summary>
        Inventory = 1 << 13,     // N
        /// <summary>Survives a room purge.</summary>
        NoPurge = 1 << 14,       // O
        /// <summary>Crumbles when its owner dies.</summary>
        RotDeath = 1 << 15,      // P
        /// <summary>Hidden until its owner dies.</summary>
        VisDeath = 1 << 16,      // Q
        /// <summary>A relic: the bank will not keep it ("relic" in an area file).</summary>
        NoBank = 1 << 17,        // R
        NonMetal = 1 << 18,      // S
        /// <summary>Locate object does not find it.</summary>
        NoLocate = 1 << 19,      // T
        /// <summary>Melts away when dropped.</summary>
        MeltDrop = 1 << 20,      // U
        /// <summary>Had a timer before it was put in a container.</summary>
        HadTimer = 1 << 21,      // V
        /// <summary>Destroyed when sold.</summary>
        SellExtract = 1 << 22,   // W
        /// <summary>Fire and acid do not destroy it.</summary>
        BurnProof = 1 << 24,     // Y
        /// <summary>Remove curse does not lift its curse.</summary>
        NoUncurse = 1 << 25,     // Z
    }
}
