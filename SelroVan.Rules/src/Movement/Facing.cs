namespace SelroVan.Rules.Movement;

/// <summary>
/// The eight directions a character can face, by angle counterclockwise from south in 45 degree
/// steps (<see cref="FacingRules.DegreesOf"/>). The diagonals are the odd values, so each holds the
/// bit of <see cref="SouthEast"/> (<see cref="FacingRules.IsDiagonal"/>).
/// </summary>
public enum Facing
{
    South = 0,
    SouthEast = 1,
    East = 2,
    NorthEast = 3,
    North = 4,
    NorthWest = 5,
    West = 6,
    SouthWest = 7,
}
