using System.Collections.Generic;

namespace SelroVan.Rules.Tables;

/// <summary>Kingdom metadata.</summary>
public readonly struct KingdomInfo
{
    public KingdomInfo(Kingdom kingdom, string name, int startingAlignment)
    {
        Kingdom = kingdom;
        Name = name;
        StartingAlignment = startingAlignment;
    }

    public Kingdom Kingdom { get; }

    /// <summary>Display name, e.g. "Tier".</summary>
    public string Name { get; }

    /// <summary>
    /// Alignment a fresh character receives on joining this kingdom.
    /// </summary>
    public int StartingAlignment { get; }
}

public static class KingdomTable
{
    /// <summary>Neutral alignment (Kael).</summary>
    public const int Neutral = 0;

    /// <summary>Representative good alignment (Tier).</summary>
    public const int Good = 750;

    /// <summary>Representative evil alignment (Undermountain).</summary>
    public const int Evil = -750;

    /// <summary>
    /// The alignments are literals equal to Good, Neutral and Evil. Editing either side does not
    /// change the other.
    /// </summary>
    private static readonly KingdomInfo[] All = new[]
    {
        new KingdomInfo(Kingdom.Tier,          "Tier",          750),
        new KingdomInfo(Kingdom.Kael,          "Kael",          0),
        new KingdomInfo(Kingdom.Undermountain, "Undermountain", -750),
    };

    private static Dictionary<Kingdom, KingdomInfo> Build()
    {
        // A repeated Kingdom keeps the later row. Build reads All, so ByKingdom must stay declared
        // below it.
        Dictionary<Kingdom, KingdomInfo> map = new Dictionary<Kingdom, KingdomInfo>(All.Length);
        foreach (KingdomInfo info in All)
            map[info.Kingdom] = info;
        return map;
    }

    private static readonly Dictionary<Kingdom, KingdomInfo> ByKingdom = Build();

    /// <summary>All kingdoms in table order (Tier, Kael, Undermountain).</summary>
    public static IReadOnlyList<KingdomInfo> Entries => All;

    public static bool TryGet(Kingdom kingdom, out KingdomInfo info)
        => ByKingdom.TryGetValue(kingdom, out info);

    /// <summary>Starting alignment for a kingdom, or 0 when unknown.</summary>
    public static int StartingAlignment(Kingdom kingdom)
        => TryGet(kingdom, out KingdomInfo info) ? info.StartingAlignment : Neutral;
}
