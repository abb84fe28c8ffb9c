using System;

namespace SelroVan.Rules.Flags
{
    /// <summary>
    /// A portal's bits (A is bit 0), in the order of <c>GateFlagTable</c>.
    /// </summary>
    [Flags]
    public enum GateFlags
    {
        None = 0,
        /// <summary>Works like a normal exit: no spell needed to step through.</summary>
        NormalExit = 1 << 0,     // A
        /// <summary>The cursed may pass.</summary>
        NoCurse = 1 << 1,        // B
        /// <summary>The portal goes along with whoever steps through.</summary>
        GoWith = 1 << 2,         // C
        /// <summary>May send the traveller somewhere else.</summary>
        Buggy = 1 << 3,          // D
        /// <summary>Leads to a random room.</summary>
        Random = 1 << 4,         // E
    }
}
