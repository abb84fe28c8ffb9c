namespace SelroVan.Rules.Tables;

/// <summary>The weapon skill behind each <see cref="WeaponClass"/>.</summary>
public static class WeaponClassExtensions
{
    /// <summary>
    /// The name of the skill a weapon of this class is swung with, as the skill tables spell
    /// it; empty for an exotic weapon, which no skill trains.
    /// </summary>
    public static string ToSkillName(this WeaponClass weaponClass)
    {
        switch (weaponClass)
        {
            case WeaponClass.Sword: return "sword";
            case WeaponClass.Dagger: return "dagger";
            case WeaponClass.Spear: return "spear";
            case WeaponClass.Mace: return "mace";
            case WeaponClass.Axe: return "axe";
            case WeaponClass.Flail: return "flail";
            case WeaponClass.Whip: return "whip";
            case WeaponClass.Polearm: return "polearm";
            case WeaponClass.Bow: return "bow";
            default: return "";
        }
    }
}
