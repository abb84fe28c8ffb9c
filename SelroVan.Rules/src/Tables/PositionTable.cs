/*
 * Maps each Position value to a full name and a short abbreviation, using the enum's integer value
 * as an index into a nine-entry array.
 */
using System;

namespace SelroVan.Rules.Tables
{
    [Serializable]
    public struct PositionInfo
    {
        public string name;         // Full name, e.g. sitting
        public string abbreviation; // Short name, e.g. sit

        public PositionInfo(string name, string abbreviation)
        {
            this.name = name;
            this.abbreviation = abbreviation;
        }
    }

    public static class PositionTable
    {
        /// <summary>
        /// Example: a Position whose integer value is 3 returns stunned/stun. Any value outside
        /// 0..8, such as -1 or 9, returns a quitting/quit record instead of throwing.
        /// </summary>
        public static PositionInfo Get(Position position)
        {
            var index = (int)position;
            if (index < 0 || index >= All.Length)
                return new PositionInfo("quitting", "quit");

            return All[index];
        }

        /// <summary>
        /// Order matters here: Get indexes this array by the enum's integer value, so entry n
        /// describes the position whose value is n. Inserting or reordering entries shifts every
        /// lookup.
        /// </summary>
        public static readonly PositionInfo[] All =
        {
            new PositionInfo("dead", "dead"),
            new PositionInfo("mortally wounded", "mort"),
            new PositionInfo("incapacitated", "incap"),
            new PositionInfo("stunned", "stun"),
            new PositionInfo("sleeping", "sleep"),
            new PositionInfo("resting", "rest"),
            new PositionInfo("sitting", "sit"),
            new PositionInfo("fighting", "fight"),
            new PositionInfo("standing", "stand"),
        };
    }
}
