namespace SelroVan.Rules.Tables;

/// <summary>
/// What a spell may be aimed at, the target column of the spell table; it decides how a cast,
/// a wand or a staff picks its target and whether casting starts a fight.
/// </summary>
public enum TargetType
{
    /// <summary>Aimed at nothing; the spell reads its own argument.</summary>
    Ignore = 0,
    /// <summary>A character, whom the cast attacks.</summary>
    CharOffensive = 1,
    /// <summary>A character, helped; the caster when none is named.</summary>
    CharDefensive = 2,
    /// <summary>The caster only.</summary>
    CharSelf = 3,
    /// <summary>An object the caster carries.</summary>
    ObjInv = 4,
    /// <summary>A character helped, or else an object.</summary>
    ObjCharDef = 5,
    /// <summary>A character attacked, or else an object.</summary>
    ObjCharOff = 6,
}
