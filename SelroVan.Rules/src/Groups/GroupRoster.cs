using System.Collections.Generic;

namespace SelroVan.Rules.Groups
{
    /// <summary>
    /// The group roster's frames: the other members of the viewer's group, in the
    /// group's own order, for display beside the viewer.
    /// </summary>
    public static class GroupRoster
    {
        /// <summary>The number of roster frames</summary>
        public const int MaxFrames = 5;

        /// <summary>
        /// The group's members in order, the viewer left out.
        /// </summary>
        public static List<Character> Others(Character viewer, PlayerGroup group)
        {
            List<Character> others = new List<Character>();

            if (viewer == null || group == null)
            {
                return others;
            }

            // Group order is kept; MaxFrames is not applied here, so callers must cut the list
            // themselves.
            foreach (Character member in group.Members)
            {
                if (member != null && member != viewer)
                {
                    others.Add(member);
                }
            }

            return others;
        }
    }
}
