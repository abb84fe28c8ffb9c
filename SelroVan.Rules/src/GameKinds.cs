/*
 * Numbered enums for character-creation failure reasons, the game mode and identity kinds; every
 * member has an explicit value, so the numbers stay fixed if members are reordered.
 */
namespace SelroVan.Rules
{
    public enum CreationError
    {
        None = 0,
        NameEmpty = 1,
        NameTooShort = 2,
        NameTooLong = 3,
        NameNotLetters = 4,
        NameReserved = 5,
        NameTaken = 6,
        UnknownClass = 7,
        UnknownRace = 8,
        RaceNotSelectable = 9,
        RaceWrongKingdom = 10,
        ClassWrongKingdom = 11,
        TooManyCharacters = 12,
        UnknownWeapon = 13,
        WeaponWrongClass = 14,
    }

    public enum GameMode
    {
        Production = 0,
        Test = 1,
    }

    public enum IdentityKind
    {
        Name = 0,
        Masked = 1,
        MaskedNewbie = 2,
        Legendary = 3,
    }
}
