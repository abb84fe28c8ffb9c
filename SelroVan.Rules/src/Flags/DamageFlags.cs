using System;

namespace SelroVan.Rules.Flags
{
    /// <summary>
    /// Immunity, resistance and vulnerability bits, one area-file flag letter each (A is bit 0), in
    /// the letters of the mudprog immunity words and the order of <c>ImmFlagTable</c>; U to W carry
    /// no immunity word, and <see cref="Sun"/> takes the first of them.
    /// </summary>
    [Flags]
    public enum DamageFlags
    {
        None = 0,
        Summon = 1 << 0,         // A
        Charm = 1 << 1,          // B
        Magic = 1 << 2,          // C
        Weapon = 1 << 3,         // D
        Bash = 1 << 4,           // E
        Pierce = 1 << 5,         // F
        Slash = 1 << 6,          // G
        Fire = 1 << 7,           // H
        Cold = 1 << 8,           // I
        Lightning = 1 << 9,      // J
        Acid = 1 << 10,          // K
        Poison = 1 << 11,        // L
        Negative = 1 << 12,      // M
        Holy = 1 << 13,          // N
        Energy = 1 << 14,        // O
        Mental = 1 << 15,        // P
        Disease = 1 << 16,       // Q
        Drowning = 1 << 17,      // R
        Light = 1 << 18,         // S
        Sound = 1 << 19,         // T
        /// <summary>
        /// Daylight: a race vulnerable to it burns out of doors while the sun is up (see
        /// <c>Sunweak</c>).
        /// </summary>
        Sun = 1 << 20,           // U
        Wood = 1 << 23,          // X
        Silver = 1 << 24,        // Y
        Iron = 1 << 25,          // Z
    }
}
