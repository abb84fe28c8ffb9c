/*
 * Maps each gate flag token to its GateFlags value and a settable marker, and every one of the
 * five rows is marked settable.
 */
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Tables;

public struct GateFlagInfo
{
    public string name;
    public GateFlags flag;
    public bool settable;

    public GateFlagInfo(string name, GateFlags flag, bool settable)
    {
        this.name = name;
        this.flag = flag;
        this.settable = settable;
    }
}

public static class GateFlagTable
{
    /// <summary>
    /// Callers see the rows in this order, and finding a token means scanning the array.
    /// </summary>
    public static readonly GateFlagInfo[] All = new GateFlagInfo[]
    {
        new GateFlagInfo("normal_exit", GateFlags.NormalExit, true),
        new GateFlagInfo("no_curse", GateFlags.NoCurse, true),
        new GateFlagInfo("go_with", GateFlags.GoWith, true),
        new GateFlagInfo("buggy", GateFlags.Buggy, true),
        new GateFlagInfo("random", GateFlags.Random, true)
    };
}
