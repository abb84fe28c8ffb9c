using System;

namespace SelroVan.Rules.Flags
{
    /// <summary>
    /// A container's lid and lock, the second value of a container object (A is bit 0). Saved with
    /// each item as an int.
    /// </summary>
    [Flags]
    public enum ContainerFlags
    {
        None = 0,
        Closeable = 1 << 0,      // A
        /// <summary>Its lock cannot be picked.</summary>
        Pickproof = 1 << 1,      // B
        Closed = 1 << 2,         // C
        Locked = 1 << 3,         // D
        /// <summary>Things are put on it rather than in it.</summary>
        PutOn = 1 << 4,          // E
    }
}
