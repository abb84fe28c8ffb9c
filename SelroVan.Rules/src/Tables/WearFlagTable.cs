using System.Collections.Generic;
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Tables;

/// <summary>One wear flag and the word it is listed under.</summary>
public struct WearFlagInfo
{
    public string name;
    public WearFlags flag;

    public WearFlagInfo(string name, WearFlags flag)
    {
        this.name = name;
        this.flag = flag;
    }
}

/// <summary>Every wear flag with its word, in bit order.</summary>
public static class WearFlagTable
{
    public static readonly WearFlagInfo[] All = Build();

    private static WearFlagInfo[] Build()
    {
        var rows = new List<WearFlagInfo>();
        foreach (KeyValuePair<string, WearFlags> row in FlagNames.Of<WearFlags>())
            rows.Add(new WearFlagInfo(row.Key, row.Value));
        return rows.ToArray();
    }
}
