/*
 * Pairs each lowercase damage token with its DamageFlags value and a settable marker. All 23 rows
 * are marked settable, and callers find a token by scanning the array in order.
 */
namespace SelroVan.Rules.Tables;

using SelroVan.Rules.Flags;

public struct ImmFlagInfo
{
    public string name;          // source token, e.g. "poison", "sound"

    public DamageFlags flag;

    /// <summary>
    /// Every row in this table sets this to true, so no token here is excluded by it.
    /// </summary>
    public bool settable;

    public ImmFlagInfo(string name, DamageFlags flag, bool settable)
    {
        this.name = name;
        this.flag = flag;
        this.settable = settable;
    }
}

public static class ImmFlagTable
{
    /// <summary>
    /// Tokens such as "magic" and "bash" also appear in other tables with different enum types.
    /// Each table resolves its own tokens, so the same word means a different flag depending on
    /// which table is searched.
    /// </summary>
    public static readonly ImmFlagInfo[] All = new ImmFlagInfo[]
    {
        new ImmFlagInfo("summon", DamageFlags.Summon, true),
        new ImmFlagInfo("charm", DamageFlags.Charm, true),
        new ImmFlagInfo("magic", DamageFlags.Magic, true),
        new ImmFlagInfo("weapon", DamageFlags.Weapon, true),
        new ImmFlagInfo("bash", DamageFlags.Bash, true),
        new ImmFlagInfo("pierce", DamageFlags.Pierce, true),
        new ImmFlagInfo("slash", DamageFlags.Slash, true),
        new ImmFlagInfo("fire", DamageFlags.Fire, true),
        new ImmFlagInfo("cold", DamageFlags.Cold, true),
        new ImmFlagInfo("lightning", DamageFlags.Lightning, true),
        new ImmFlagInfo("acid", DamageFlags.Acid, true),
        new ImmFlagInfo("poison", DamageFlags.Poison, true),
        new ImmFlagInfo("negative", DamageFlags.Negative, true),
        new ImmFlagInfo("holy", DamageFlags.Holy, true),
        new ImmFlagInfo("energy", DamageFlags.Energy, true),
        new ImmFlagInfo("mental", DamageFlags.Mental, true),
        new ImmFlagInfo("disease", DamageFlags.Disease, true),
        new ImmFlagInfo("drowning", DamageFlags.Drowning, true),
        new ImmFlagInfo("light", DamageFlags.Light, true),
        new ImmFlagInfo("sound", DamageFlags.Sound, true),
        new ImmFlagInfo("wood", DamageFlags.Wood, true),
        new ImmFlagInfo("silver", DamageFlags.Silver, true),
        new ImmFlagInfo("iron", DamageFlags.Iron, true),
    };
}
