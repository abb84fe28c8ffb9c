using System;

namespace SelroVan.Rules.Flags
{
    /// <summary>
    /// What kind of body a race or mobile has, one area-file flag letter each (A is bit 0).
    /// </summary>
    [Flags]
    public enum FormFlags
    {
        None = 0,
        /// <summary>Its corpse can be eaten.</summary>
        Edible = 1 << 0,         // A
        /// <summary>Eating it poisons.</summary>
        Poison = 1 << 1,         // B
        Other = 1 << 4,          // E
        Animal = 1 << 6,         // G
        /// <summary>Thinks and speaks.</summary>
        Sentient = 1 << 7,       // H
        /// <summary>Made, not born.</summary>
        Construct = 1 << 9,      // J
        /// <summary>Two legs.</summary>
        Biped = 1 << 12,         // M
        Insect = 1 << 14,        // O
        Mammal = 1 << 21,        // V
        Bird = 1 << 22,          // W
        Reptile = 1 << 23,       // X
        Snake = 1 << 24,         // Y
        Dragon = 1 << 25,        // Z
        ColdBlood = 1 << 28,     // cc
    }
}
