using System;

namespace SelroVan.Rules.Flags
{
    /// <summary>
    /// What is affecting a character, one area-file flag letter each (A is bit 0 and Z bit 25; aa,
    /// written a in an area file, is bit 26 and on), in the letters the mudprog affect words name
    /// (<c>MobProgFlagWords</c>). An affect's <c>Bitvector</c> (an int) carries these bits, so every
    /// member stays below bit 31.
    /// </summary>
    [Flags]
    public enum AffFlags
    {
        None = 0,
        Blind = 1 << 0,          // A
        Invisible = 1 << 1,      // B
        DetectEvil = 1 << 2,     // C
        DetectInvis = 1 << 3,    // D
        DetectMagic = 1 << 4,    // E
        DetectHidden = 1 << 5,   // F
        DetectGood = 1 << 6,     // G
        Sanctuary = 1 << 7,      // H
        FaerieFire = 1 << 8,     // I
        /// <summary>Sees warm bodies in the dark.</summary>
        Infrared = 1 << 9,       // J
        Curse = 1 << 10,         // K
        /// <summary>Held fast by a web trap: cannot flee. The one letter no mudprog word names.</summary>
        Web = 1 << 11,           // L
        Poison = 1 << 12,        // M
        ProtectEvil = 1 << 13,   // N
        ProtectGood = 1 << 14,   // O
        Sneak = 1 << 15,         // P
        Hide = 1 << 16,          // Q
        Sleep = 1 << 17,         // R
        Charm = 1 << 18,         // S
        Flying = 1 << 19,        // T
        PassDoor = 1 << 20,      // U
        Haste = 1 << 21,         // V
        Calm = 1 << 22,          // W
        Plague = 1 << 23,        // X
        Weaken = 1 << 24,        // Y
        /// <summary>Sees in the dark.</summary>
        DarkVision = 1 << 25,    // Z
        Berserk = 1 << 26,       // aa
        Swim = 1 << 27,          // bb
        Regeneration = 1 << 28,  // cc
        Slow = 1 << 29,          // dd
        /// <summary>
        /// The combat lock: fighting lately, so the character may not quit, recall, gate or be
        /// summoned away.
        /// </summary>
        NoQuit = 1 << 30,        // ee
    }
}
