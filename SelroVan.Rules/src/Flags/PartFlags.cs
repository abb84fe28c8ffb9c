using System;

namespace SelroVan.Rules.Flags
{
    /// <summary>
    /// The body parts a race or mobile has, one area-file flag letter each (A is bit 0), in the
    /// order of <c>PartFlagTable</c>; R to T are unused, so the trophy parts start at U.
    /// </summary>
    [Flags]
    public enum PartFlags
    {
        None = 0,
        Head = 1 << 0,           // A
        Arms = 1 << 1,           // B
        Legs = 1 << 2,           // C
        Heart = 1 << 3,          // D
        Brains = 1 << 4,         // E
        Guts = 1 << 5,           // F
        Hands = 1 << 6,          // G
        Feet = 1 << 7,           // H
        Fingers = 1 << 8,        // I
        Ear = 1 << 9,            // J
        Eye = 1 << 10,           // K
        LongTongue = 1 << 11,    // L
        Eyestalks = 1 << 12,     // M
        Tentacles = 1 << 13,     // N
        Fins = 1 << 14,          // O
        Wings = 1 << 15,         // P
        Tail = 1 << 16,          // Q
        Claws = 1 << 20,         // U
        Fangs = 1 << 21,         // V
        Horns = 1 << 22,         // W
        Scales = 1 << 23,        // X
        Tusks = 1 << 24,         // Y
    }
}
