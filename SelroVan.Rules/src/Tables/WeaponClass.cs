namespace SelroVan.Rules.Tables;

/// <summary>
/// The kind of weapon, the first value of a weapon object, which decides the skill that
/// swings it (<see cref="WeaponClassExtensions.ToSkillName"/>).
/// </summary>
public enum WeaponClass
{
    /// <summary>Nothing ordinary: no weapon skill trains it.</summary>
    Exotic = 0,
    Sword = 1,
    Dagger = 2,
    /// <summary>Spears and staves.</summary>
    Spear = 3,
    /// <summary>Maces and clubs.</summary>
    Mace = 4,
    Axe = 5,
    Flail = 6,
    Whip = 7,
    Polearm = 8,
    Bow = 9,
    /// <summary>A staff, drawn as its own class of weapon.</summary>
    Staff = 10,
    /// <summary>No weapon class at all.</summary>
    None = -1,
}
