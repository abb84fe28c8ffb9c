using System.Collections.Generic;

namespace SelroVan.Rules.Areas
{
    /// <summary>The mobiles and objects one run of an area's resets produced.</summary>
    public sealed class ResetResult
    {
        /// <summary>
        /// Readonly references, but callers still add to and read the lists themselves.
        /// </summary>
        public readonly List<PendingMobile> Mobiles = new List<PendingMobile>();
        public readonly List<PendingObject> Objects = new List<PendingObject>();
    }
}
