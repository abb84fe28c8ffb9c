using System.Collections.Generic;

namespace SelroVan.Rules
{
    /// <summary>The who listing for one viewer: the lines they may see and the head counts.</summary>
    public sealed class WhoResult
    {
        /// <summary>The characters the viewer can see, in world order.</summary>
        public List<WhoEntry> Entries = new List<WhoEntry>();

        /// <summary>Every player online, seen or not.</summary>
        public int TotalOnline;

        /// <summary>Players of the viewer's kingdom, staff aside.</summary>
        public int Allies;

        /// <summary>Players of the other kingdoms, staff aside.</summary>
        public int Enemies;
    }
}
