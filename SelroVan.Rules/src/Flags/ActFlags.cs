using System;

namespace SelroVan.Rules.Flags
{
    /// <summary>
    /// A mobile's act bits, one area-file flag letter each (A is bit 0 and Z bit 25; aa, written
    /// a in an area file, is bit 26 and on), in the letters the mudprog act words name
    /// (<c>MobProgFlagWords</c>). The importer sets <see cref="IsNpc"/> on every mobile it reads.
    /// </summary>
    [Flags]
    public enum ActFlags
    {
        None = 0,
        /// <summary>Marks a mobile; always set on an imported one.</summary>
        IsNpc = 1 << 0,          // A
        /// <summary>Never wanders from its room.</summary>
        Sentinel = 1 << 1,       // B
        /// <summary>Picks up what lies on the ground.</summary>
        Scavenger = 1 << 2,      // C
        NoFlee = 1 << 3,         // D
        /// <summary>Can be ridden.</summary>
        Mount = 1 << 4,          // E
        /// <summary>Attacks players on sight.</summary>
        Aggressive = 1 << 5,     // F
        /// <summary>Does not wander out of its own area.</summary>
        StayArea = 1 << 6,       // G
        /// <summary>Flees when badly hurt.</summary>
        Wimpy = 1 << 7,          // H
        Pet = 1 << 8,            // I
        /// <summary>Trains stats (the TRAIN command's trainer).</summary>
        Train = 1 << 9,          // J
        /// <summary>Teaches skills (the PRACTICE command's teacher).</summary>
        Practice = 1 << 10,      // K
        /// <summary>Teaches warriors and barbarians.</summary>
        PracWarBar = 1 << 11,    // L
        /// <summary>Teaches knights and rangers.</summary>
        PracKniRan = 1 << 12,    // M
        /// <summary>Teaches mages, illusionists and warlocks.</summary>
        PracMagIllWrl = 1 << 13, // N
        Undead = 1 << 14,        // O
        /// <summary>Teaches clerics and druids.</summary>
        PracCleDru = 1 << 15,    // P
        /// <summary>Fights with a cleric's spells.</summary>
        Cleric = 1 << 16,        // Q
        /// <summary>Fights with a mage's spells.</summary>
        Mage = 1 << 17,          // R
        /// <summary>Fights as a thief.</summary>
        Thief = 1 << 18,         // S
        /// <summary>Fights as a warrior.</summary>
        Warrior = 1 << 19,       // T
        /// <summary>Its alignment does not move.</summary>
        NoAlign = 1 << 20,       // U
        /// <summary>Survives a room purge.</summary>
        NoPurge = 1 << 21,       // V
        /// <summary>Stays out of doors.</summary>
        Outdoors = 1 << 22,      // W
        /// <summary>Teaches necromancers.</summary>
        PracNec = 1 << 23,       // X
        /// <summary>Stays indoors.</summary>
        Indoors = 1 << 24,       // Y
        /// <summary>Teaches assassins and bards.</summary>
        PracAssBar = 1 << 25,    // Z
        Healer = 1 << 26,        // aa
        /// <summary>Lets players gain skills from it (the GAIN command).</summary>
        Gain = 1 << 27,          // bb
        /// <summary>Updated even where no player is.</summary>
        UpdateAlways = 1 << 28,  // cc
        /// <summary>Changes money.</summary>
        Changer = 1 << 29,       // dd
        /// <summary>Hunts down those who fled from it.</summary>
        Hunt = 1 << 30,          // ee
        /// <summary>Killing this mobile earns no experience.</summary>
        NoExperience = 1 << 31,  // ff
    }
}
