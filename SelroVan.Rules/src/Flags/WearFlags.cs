using System;

namespace SelroVan.Rules.Flags
{
    /// <summary>
    /// Where an object can be worn, and whether it can be taken at all, one area-file flag letter
    /// each (A is bit 0). After the seventeen places, R to V limit an item to a class group
    /// (<c>ClassArchetypeTable</c>) and W to Y to a kingdom.
    /// </summary>
    [Flags]
    public enum WearFlags
    {
        None = 0,
        /// <summary>Can be picked up.</summary>
        Take = 1 << 0,           // A
        Finger = 1 << 1,         // B
        Neck = 1 << 2,           // C
        Body = 1 << 3,           // D
        Head = 1 << 4,           // E
        Legs = 1 << 5,           // F
        Feet = 1 << 6,           // G
        Hands = 1 << 7,          // H
        Arms = 1 << 8,           // I
        Shield = 1 << 9,         // J
        About = 1 << 10,         // K
        Waist = 1 << 11,         // L
        Wrist = 1 << 12,         // M
        Wield = 1 << 13,         // N
        Hold = 1 << 14,          // O
        /// <summary>Cannot be sacrificed.</summary>
        NoSac = 1 << 15,         // P
        /// <summary>Floats nearby.</summary>
        WearFloat = 1 << 16,     // Q
        /// <summary>Only warriors and barbarians may use it.</summary>
        Warrior = 1 << 17,       // R
        /// <summary>Only rangers, knights and warlocks may use it.</summary>
        MidWarrior = 1 << 18,    // S
        /// <summary>Only mages and illusionists may use it.</summary>
        Mage = 1 << 19,          // T
        /// <summary>Only clerics, druids and necromancers may use it.</summary>
        Healer = 1 << 20,        // U
        /// <summary>Only assassins and bards may use it.</summary>
        Rogue = 1 << 21,         // V
        /// <summary>Only the Tier kingdom may use it.</summary>
        Tier = 1 << 22,          // W
        /// <summary>Only the Kael kingdom may use it.</summary>
        Kael = 1 << 23,          // X
        /// <summary>Only the Undermountain kingdom may use it.</summary>
        Ud = 1 << 24,            // Y
    }
}
