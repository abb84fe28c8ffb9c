using System.Collections.Generic;

namespace SelroVan.Rules.Areas
{
    /// <summary>What <see cref="AreaLoader.LoadAll"/> loaded, and every file or line it could not.</summary>
    public sealed class AreaLoadReport
    {
        /// <summary>Area files loaded whole.</summary>
        public int Areas;

        /// <summary>Rooms, mobiles and objects those files gave.</summary>
        public int Rooms;
        public int Mobiles;
        public int Objects;

        /// <summary>One line for each file or list entry that failed, naming the file.</summary>
        public List<string> Failures = new List<string>();

        /// <summary>A summary such as "2 area(s): 40 room(s), 12 mobile(s), 30 object(s)".</summary>
        public override string ToString()
        {
            string summary = Areas + " area(s): " + Rooms + " room(s), " + Mobiles + " mobile(s), " + Objects + " object(s)";
            if (Failures.Count > 0) summary += ", " + Failures.Count + " failure(s)";
            return summary;
        }
    }
}
