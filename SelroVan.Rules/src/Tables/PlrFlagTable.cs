/*
 * Holds a fixed array of PlrFlagInfo entries, each pairing a lowercase keyword with a PlrFlags
 * value and a boolean. The array is built once, when the class is first used, and every caller
 * shares it.
 */
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Tables
{
    public static class PlrFlagTable
    {
        /// <summary>
        /// Entries keep the order they are declared in. The first entry, npc, passes null where
        /// every other entry passes a PlrFlags value, so code that reads the flag must allow for
        /// null. The third argument is true only for permit.
        /// </summary>
        public static readonly PlrFlagInfo[] All = 
        {
            new PlrFlagInfo("npc", null, false),
            new PlrFlagInfo("autoassist", PlrFlags.AutoAssist, false),
            new PlrFlagInfo("autoexit", PlrFlags.AutoExit, false),
            new PlrFlagInfo("autoloot", PlrFlags.AutoLoot, false),
            new PlrFlagInfo("autosac", PlrFlags.AutoSac, false),
            new PlrFlagInfo("autogold", PlrFlags.AutoGold, false),
            new PlrFlagInfo("autosplit", PlrFlags.AutoSplit, false),
            new PlrFlagInfo("holylight", PlrFlags.HolyLight, false),
            new PlrFlagInfo("can_loot", PlrFlags.CanLoot, false),
            new PlrFlagInfo("nosummon", PlrFlags.NoSummon, false),
            new PlrFlagInfo("nofollow", PlrFlags.NoFollow, false),
            new PlrFlagInfo("colour", PlrFlags.Colour, false),
            new PlrFlagInfo("permit", PlrFlags.Permit, true),
            new PlrFlagInfo("log", PlrFlags.Log, false),
            new PlrFlagInfo("deny", PlrFlags.Deny, false),
            new PlrFlagInfo("freeze", PlrFlags.Freeze, false),
            new PlrFlagInfo("thief", PlrFlags.Thief, false),
            new PlrFlagInfo("killer", PlrFlags.Killer, false),
        };
    }
}
