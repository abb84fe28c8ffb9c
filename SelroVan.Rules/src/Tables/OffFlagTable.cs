/*
 * Pairs each behaviour token, such as the attack and assist tokens, with its OffFlags value and a
 * grantsBehavior marker, which is true on all 21 rows.
 */
namespace SelroVan.Rules.Tables;

using SelroVan.Rules.Flags;

public struct OffFlagInfo
{
    public string name;             // source token, e.g. "bash", "dirt_kick", "assist_guard"
    public OffFlags flag;
    /// <summary>
    /// This takes the place the other flag tables give to settable, and every row here sets it to
    /// true.
    /// </summary>
    public bool grantsBehavior;

    public OffFlagInfo(string name, OffFlags flag, bool grantsBehavior)
    {
        this.name = name;
        this.flag = flag;
        this.grantsBehavior = grantsBehavior;
    }
}

public static class OffFlagTable
{
    /// <summary>
    /// Tokens use underscores and do not always mirror the enum: "dirt_kick" maps to
    /// OffFlags.KickDirt. The six assist_ rows sit together at the end, and "bash" here is distinct
    /// from the bash token in the damage flag table.
    /// </summary>
    public static readonly OffFlagInfo[] All = new OffFlagInfo[]
    {
        new OffFlagInfo("area_attack", OffFlags.AreaAttack, true),
        new OffFlagInfo("backstab", OffFlags.Backstab, true),
        new OffFlagInfo("bash", OffFlags.Bash, true),
        new OffFlagInfo("berserk", OffFlags.Berserk, true),
        new OffFlagInfo("disarm", OffFlags.Disarm, true),
        new OffFlagInfo("dodge", OffFlags.Dodge, true),
        new OffFlagInfo("fade", OffFlags.Fade, true),
        new OffFlagInfo("fast", OffFlags.Fast, true),
        new OffFlagInfo("kick", OffFlags.Kick, true),
        new OffFlagInfo("dirt_kick", OffFlags.KickDirt, true),
        new OffFlagInfo("parry", OffFlags.Parry, true),
        new OffFlagInfo("rescue", OffFlags.Rescue, true),
        new OffFlagInfo("tail", OffFlags.Tail, true),
        new OffFlagInfo("trip", OffFlags.Trip, true),
        new OffFlagInfo("crush", OffFlags.Crush, true),
        new OffFlagInfo("assist_all", OffFlags.AssistAll, true),
        new OffFlagInfo("assist_align", OffFlags.AssistAlign, true),
        new OffFlagInfo("assist_race", OffFlags.AssistRace, true),
        new OffFlagInfo("assist_players", OffFlags.AssistPlayers, true),
        new OffFlagInfo("assist_guard", OffFlags.AssistGuard, true),
        new OffFlagInfo("assist_vnum", OffFlags.AssistVnum, true),
    };

}
