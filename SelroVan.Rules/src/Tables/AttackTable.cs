using System;

namespace SelroVan.Rules.Tables;

/// <summary>A kind of blow: the area file's word, the noun the fight prints, and the damage it deals.</summary>
public struct AttackInfo
{
    /// <summary>The area file's word.</summary>
    public string name;
    /// <summary>The noun the fight prints.</summary>
    public string noun;
    /// <summary>The damage the blow deals.</summary>
    public DamageClass damageClass;

    /// <summary>A row of the table.</summary>
    public AttackInfo(string name, string noun, DamageClass damageClass)
    {
        this.name = name;
        this.noun = noun;
        this.damageClass = damageClass;
    }
}

/// <summary>
/// The blows mobiles and weapons deal, by index; row 0, "none", is a plain hit and stands in for
/// any word or index the table does not hold. Rows 3, 7 and 11 are the hit, punch and blast a
/// mobile with no attack type is given (MobFactory).
/// </summary>
public static class AttackTable
{
    /// <summary>Every row, by index.</summary>
    public static readonly AttackInfo[] All =
    {
        new AttackInfo("none",      "hit",           DamageClass.None),
        new AttackInfo("slice",     "slice",         DamageClass.Slash),
        new AttackInfo("stab",      "stab",          DamageClass.Pierce),
        new AttackInfo("hit",       "hit",           DamageClass.Bash),
        new AttackInfo("whip",      "whip",          DamageClass.Slash),
        new AttackInfo("claw",      "claw",          DamageClass.Slash),
        new AttackInfo("pierce",    "pierce",        DamageClass.Pierce),
        new AttackInfo("punch",     "punch",         DamageClass.Bash),
        new AttackInfo("crush",     "crush",         DamageClass.Bash),
        new AttackInfo("grep",      "grep",          DamageClass.Slash),
        new AttackInfo("bite",      "bite",          DamageClass.Pierce),
        new AttackInfo("blast",     "blast",         DamageClass.Bash),
        new AttackInfo("suction",   "suction",       DamageClass.Bash),
        new AttackInfo("beating",   "beating",       DamageClass.Bash),
        new AttackInfo("digestion", "digestion",     DamageClass.Acid),
        new AttackInfo("charge",    "charge",        DamageClass.Charge),
        new AttackInfo("slap",      "slap",          DamageClass.Bash),
        new AttackInfo("pound",     "pound",         DamageClass.Bash),
        new AttackInfo("wrath",     "wrath",         DamageClass.Energy),
        new AttackInfo("magic",     "magic",         DamageClass.Energy),
        new AttackInfo("divine",    "divine power",  DamageClass.Holy),
        new AttackInfo("cleave",    "cleave",        DamageClass.Slash),
        new AttackInfo("scratch",   "scratch",       DamageClass.Pierce),
        new AttackInfo("peck",      "peck",          DamageClass.Pierce),
        new AttackInfo("peckb",     "peck",          DamageClass.Bash),
        new AttackInfo("chop",      "chop",          DamageClass.Slash),
        new AttackInfo("sting",     "sting",         DamageClass.Pierce),
        new AttackInfo("smash",     "smash",         DamageClass.Bash),
        new AttackInfo("shbite",    "shocking bite", DamageClass.Lightning),
        new AttackInfo("flbite",    "flaming bite",  DamageClass.Fire),
        new AttackInfo("frbite",    "freezing bite", DamageClass.Cold),
        new AttackInfo("acbite",    "acidic bite",   DamageClass.Acid),
        new AttackInfo("chomp",     "chomp",         DamageClass.Pierce),
        new AttackInfo("drain",     "life drain",    DamageClass.Negative),
        new AttackInfo("thrust",    "thrust",        DamageClass.Pierce),
        new AttackInfo("slime",     "slime",         DamageClass.Acid),
        new AttackInfo("shock",     "shock",         DamageClass.Lightning),
        new AttackInfo("thwack",    "thwack",        DamageClass.Bash),
        new AttackInfo("flame",     "flame",         DamageClass.Fire),
        new AttackInfo("chill",     "chill",         DamageClass.Cold),
        new AttackInfo("slash",     "slash",         DamageClass.Slash),
    };

    /// <summary>The row of a word, ignoring case; 0 for an unknown, blank or null word.</summary>
    public static int IndexOf(string name)
    {
        string wanted = (name ?? "").Trim();
        for (int i = 0; i < All.Length; i++)
            if (string.Equals(All[i].name, wanted, StringComparison.OrdinalIgnoreCase))
                return i;
        return 0;
    }

    /// <summary>The row at an index; row 0 for an index outside the table.</summary>
    public static AttackInfo Get(int index)
    {
        return index >= 0 && index < All.Length ? All[index] : All[0];
    }

    /// <summary>The damage a word's blow deals; none for an unknown word.</summary>
    public static DamageClass DamageClassFor(string name)
    {
        return Get(IndexOf(name)).damageClass;
    }
}
