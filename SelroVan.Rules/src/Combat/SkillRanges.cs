using System;

namespace SelroVan.Rules.Combat
{
    /// <summary>
    /// The world units each <see cref="SkillRange"/> band covers, handed in by the game. While
    /// nobody has handed them in, reach is not checked.
    /// </summary>
    public static class SkillRanges
    {
        /// <summary>The world units for a band; null when the game has given none.</summary>
        public static Func<SkillRange, float> UnitsFor { get; set; }

        /// <summary>Whether something <paramref name="distance"/> away is inside <paramref name="band"/>.</summary>
        public static bool Within(SkillRange band, float distance)
        {
            Func<SkillRange, float> units = UnitsFor;
            return units == null || distance <= units(band);
        }
    }
}
