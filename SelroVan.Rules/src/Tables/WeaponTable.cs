using System;
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Tables;

/// <summary>A starting weapon a player may choose: its word, its class and the skill that wields it.</summary>
public struct WeaponTypeInfo
{
    public string name;
    public WeaponClass weaponClass;
    public string skillName;

    public WeaponTypeInfo(string name, WeaponClass weaponClass, string skillName)
    {
        this.name = name;
        this.weaponClass = weaponClass;
        this.skillName = skillName;
    }
}

/// <summary>The weapons a character can start with, and the area file's weapon-class words.</summary>
public static class WeaponTable
{
    /// <summary>The staff is a spear-class weapon, so it trains spear.</summary>
    public static readonly WeaponTypeInfo[] All =
    {
        new WeaponTypeInfo("sword",   WeaponClass.Sword,   "sword"),
        new WeaponTypeInfo("mace",    WeaponClass.Mace,    "mace"),
        new WeaponTypeInfo("dagger",  WeaponClass.Dagger,  "dagger"),
        new WeaponTypeInfo("axe",     WeaponClass.Axe,     "axe"),
        new WeaponTypeInfo("staff",   WeaponClass.Spear,   "spear"),
        new WeaponTypeInfo("flail",   WeaponClass.Flail,   "flail"),
        new WeaponTypeInfo("whip",    WeaponClass.Whip,    "whip"),
        new WeaponTypeInfo("polearm", WeaponClass.Polearm, "polearm"),
    };

    /// <summary>
    /// The weapon class an area file's word names, ignoring case: a class's own name, or a
    /// starting weapon's word (so "staff" is a spear). Anything else is exotic.
    /// </summary>
    public static WeaponClass ClassFor(string word)
    {
        string wanted = (word ?? "").Trim();
        if (wanted.Length == 0) return WeaponClass.Exotic;
        foreach (WeaponTypeInfo info in All)
            if (string.Equals(info.name, wanted, StringComparison.OrdinalIgnoreCase))
                return info.weaponClass;
        // Digits would parse as any number, named or not, so only names are taken.
        if (!char.IsDigit(wanted[0]) && wanted[0] != '-'
            && Enum.TryParse(wanted, true, out WeaponClass named))
            return named;
        return WeaponClass.Exotic;
    }
}
