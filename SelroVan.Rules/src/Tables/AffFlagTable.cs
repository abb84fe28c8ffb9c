using System.Collections.Generic;
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Tables;

/// <summary>One affect flag and the word it is listed under.</summary>
public struct AffFlagInfo
{
    public string name;
    public AffFlags flag;

    public AffFlagInfo(string name, AffFlags flag)
    {
        this.name = name;
        this.flag = flag;
    }
}

/// <summary>
/// Every affect flag with its word, in bit order, for the listings that name a character's
/// affects.
/// </summary>
public static class AffFlagTable
{
    public static readonly AffFlagInfo[] All = Build();

    private static AffFlagInfo[] Build()
    {
        var rows = new List<AffFlagInfo>();
        foreach (KeyValuePair<string, AffFlags> row in FlagNames.Of<AffFlags>())
            rows.Add(new AffFlagInfo(row.Key, row.Value));
        return rows.ToArray();
    }
}
