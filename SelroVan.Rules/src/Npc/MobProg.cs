/*
 * Describes NPC program attachments, the flag tables and comparison operators a check can use, and
 * a parsed check.
 */
namespace SelroVan.Rules.Npc;

public struct MobProgAttachment
{
    public MobTrigger Trigger;
    public int Program;
    public string Phrase;
    public int Percent;
}

public enum MobProgFlagTable
{
    Act,
    Affect,
    Offence,
    Immunity,
}

public enum MobProgComparison
{
    /// <summary>
    /// Zero, so a default MobProgCheck holds None as its comparison.
    /// </summary>
    None = 0,
    Equal = 1,
    NotEqual = 2,
    Greater = 3,
    GreaterOrEqual = 4,
    Less = 5,
    LessOrEqual = 6,
}

public struct MobProgCheck
{
    public string Keyword;

    public string Subject;

    public MobProgComparison Comparison;

    public int Value;

    public string Argument;

    public bool Known;
}
