/*
 * Holds the fixed list of character class rows and a case-insensitive map from name to position in
 * that list, so TryGet and IndexOf answer with a dictionary lookup instead of scanning the array.
 * The map stores positions rather than rows, so both queries read the row from All itself.
 */
using System;
using System.Collections.Generic;

namespace SelroVan.Rules.Tables;

public static class ClassTable
{
    /// <summary>
    /// If two rows shared a name ignoring case, the later row's index would win, because the
    /// indexer overwrites rather than throwing.
    /// </summary>
    private static Dictionary<string, int> BuildIndex()
    {
        Dictionary<string, int> map = new Dictionary<string, int>(All.Length, StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < All.Length; i++)
            map[All[i].Name] = i;
        return map;
    }

    // ---------------------------------------------------------------
    // Table data
    // ---------------------------------------------------------------

    public static readonly ClassInfo[] All = new[]
    {
        new ClassInfo("mage",        "Mag", Stat.Intelligence, Thac0AtLevel0,
                                            6, 6, 8, true, 130),
        new ClassInfo("cleric",      "Cle", Stat.Wisdom,       Thac0AtLevel0,
                                            2, 7, 10, true, 150),
        new ClassInfo("assassin",    "Ass", Stat.Dexterity,    Thac0AtLevel0,
                                           -4, 8, 13, false, 200),
        new ClassInfo("warrior",     "War", Stat.Strength,     Thac0AtLevel0,
                                          -10, 11, 15, false, 200),
        new ClassInfo("barbarian",   "Bar", Stat.Strength,     Thac0AtLevel0,
                                          -15, 14, 18, false, 250),
        new ClassInfo("knight",      "Kni", Stat.Strength,      Thac0AtLevel0,
                                          -10, 10, 14, true, 180),
        new ClassInfo("ranger",      "Ran", Stat.Strength,      Thac0AtLevel0,
                                          -10, 10, 14, true, 180),
        new ClassInfo("warlock",     "Wlk", Stat.Intelligence, Thac0AtLevel0,
                                            0, 7,  8, true, 170),
        new ClassInfo("illusionist", "Ill", Stat.Intelligence, Thac0AtLevel0,
                                            6, 6, 8, true, 130),
        new ClassInfo("necromancer", "Nec", Stat.Intelligence, Thac0AtLevel0,
                                             2, 7, 10, true, 150),
        new ClassInfo("bard",        "Brd", Stat.Dexterity, Thac0AtLevel0,
                                            -4, 8, 13, true, 180),
        new ClassInfo("druid",       "Dru", Stat.Wisdom,        Thac0AtLevel0,
                                             2, 7, 10, true, 150),
    };

    /// <summary>
    /// Static initializers run in textual order, so this must stay below All. If it were moved
    /// above, BuildIndex would read All while it is still null and the type initializer would fail.
    /// </summary>
    private static readonly Dictionary<string, int> IndexByName = BuildIndex();

    // ---------------------------------------------------------------
    // Query helpers
    // ---------------------------------------------------------------

    public static bool TryGet(string? className, out ClassInfo info)
    {
        // A null name is rejected first because Dictionary lookups throw on a null key. For
        // example, TryGet("Warrior") finds index 3 and returns the warrior row.
        if (className != null && IndexByName.TryGetValue(className, out int i))
        { info = All[i]; return true; }
        // On a miss the out value is the default of ClassInfo, so callers must check the return
        // value before using it.
        info = default;
        return false;
    }

    /// <summary>
    /// Index into <see cref="All"/> by class name (case-insensitive), or -1 if not found.
    /// </summary>
    public static int IndexOf(string? className)
    {
        return (className != null && IndexByName.TryGetValue(className, out int i)) ? i : -1;
    }

    /// <summary>
    /// This is a constant, so the rows above can use it even though it is declared after them.
    /// </summary>
    public const int Thac0AtLevel0 = 20;
    public const int SkillAdept    = 75;
}
