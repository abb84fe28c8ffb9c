using System;

namespace SelroVan.Rules.Flags
{
    /// <summary>
    /// A weapon's special bits, the fifth value of a weapon object (A is bit 0), in the order an
    /// identify readout names them.
    /// </summary>
    [Flags]
    public enum WeaponType
    {
        None = 0,
        Flaming = 1 << 0,        // A
        Frost = 1 << 1,          // B
        /// <summary>Drains life from what it hits.</summary>
        Vampiric = 1 << 2,       // C
        Sharp = 1 << 3,          // D
        Vorpal = 1 << 4,         // E
        /// <summary>Needs both hands.</summary>
        TwoHands = 1 << 5,       // F
        Shocking = 1 << 6,       // G
        Poison = 1 << 7,         // H
    }
}
