/*
 * Pairs each body part token with its PartFlags value plus two markers: whether the part counts as
 * a trophy and whether it is settable. All 22 rows are settable, and only the last five, claws
 * through tusks, are trophies.
 */
namespace SelroVan.Rules.Tables;

using SelroVan.Rules.Flags;

public struct PartFlagInfo
{
    public string name;
    public PartFlags flag;
    public bool isTrophy;
    public bool settable;

    /// <summary>
    /// isTrophy comes before settable and both are bool, so swapping the two arguments still
    /// compiles. Check the order when adding rows.
    /// </summary>
    public PartFlagInfo(string name, PartFlags flag, bool isTrophy, bool settable)
    {
        this.name = name;
        this.flag = flag;
        this.isTrophy = isTrophy;
        this.settable = settable;
    }
}

public static class PartFlagTable
{
    /// <summary>
    /// To mark a part as a trophy, set the third argument. "tail" is listed but is not a trophy,
    /// and it shares its token with the tail row in the behaviour flag table.
    /// </summary>
    public static readonly PartFlagInfo[] All = new PartFlagInfo[]
    {
        new PartFlagInfo("head", PartFlags.Head, false, true),
        new PartFlagInfo("arms", PartFlags.Arms, false, true),
        new PartFlagInfo("legs", PartFlags.Legs, false, true),
        new PartFlagInfo("heart", PartFlags.Heart, false, true),
        new PartFlagInfo("brains", PartFlags.Brains, false, true),
        new PartFlagInfo("guts", PartFlags.Guts, false, true),
        new PartFlagInfo("hands", PartFlags.Hands, false, true),
        new PartFlagInfo("feet", PartFlags.Feet, false, true),
        new PartFlagInfo("fingers", PartFlags.Fingers, false, true),
        new PartFlagInfo("ear", PartFlags.Ear, false, true),
        new PartFlagInfo("eye", PartFlags.Eye, false, true),
        new PartFlagInfo("long_tongue", PartFlags.LongTongue, false, true),
        new PartFlagInfo("eyestalks", PartFlags.Eyestalks, false, true),
        new PartFlagInfo("tentacles", PartFlags.Tentacles, false, true),
        new PartFlagInfo("fins", PartFlags.Fins, false, true),
        new PartFlagInfo("wings", PartFlags.Wings, false, true),
        new PartFlagInfo("tail", PartFlags.Tail, false, true),
        new PartFlagInfo("claws", PartFlags.Claws, true, true),
        new PartFlagInfo("fangs", PartFlags.Fangs, true, true),
        new PartFlagInfo("horns", PartFlags.Horns, true, true),
        new PartFlagInfo("scales", PartFlags.Scales, true, true),
        new PartFlagInfo("tusks", PartFlags.Tusks, true, true),
    };
}
