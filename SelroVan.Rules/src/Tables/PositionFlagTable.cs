/*
 * Defines a mutable record of a position keyword, its Position value and a playerSettable boolean,
 * and a shared table of all nine positions.
 */
namespace SelroVan.Rules.Tables
{
    /// <summary>
    /// Fields are public and writable, so a copy taken from the table can be changed without
    /// touching the table entry.
    /// </summary>
    public struct PositionFlagInfo
    {
        public string name;
        public Position position;
        public bool playerSettable;

        public PositionFlagInfo(string name, Position position, bool playerSettable)
        {
            this.name = name;
            this.position = position;
            this.playerSettable = playerSettable;
        }
    }

    public static class PositionFlagTable
    {
        /// <summary>
        /// Entries run from dead to standing in the same order as PositionTable.All. playerSettable
        /// is true only for sleeping, resting, sitting and standing.
        /// </summary>
        public static readonly PositionFlagInfo[] All =
        {
            new PositionFlagInfo("dead", Position.Dead, false),
            new PositionFlagInfo("mortal", Position.Mortal, false),
            new PositionFlagInfo("incap", Position.Incap, false),
            new PositionFlagInfo("stunned", Position.Stunned, false),
            new PositionFlagInfo("sleeping", Position.Sleeping, true),
            new PositionFlagInfo("resting", Position.Resting, true),
            new PositionFlagInfo("sitting", Position.Sitting, true),
            new PositionFlagInfo("fighting", Position.Fighting, false),
            new PositionFlagInfo("standing", Position.Standing, true),
        };
    }
}
