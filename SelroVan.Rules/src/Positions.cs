namespace SelroVan.Rules;

/// <summary>
/// What a character's <i>position</i> lets them do — the rung of standing, sitting
/// or lying a body is on, and the things only some of them allow.
/// </summary>
public static class Positions
{
    /// <summary>The lowest position an action may be taken from.</summary>
    public const Position ActMinimum = Position.Resting;

    /// <summary>Whether a position is one of the three off-the-feet rungs: sleeping, resting or sitting.</summary>
    public static bool IsOffTheirFeet(Position position)
    {
        // Listed one by one rather than as a range, so positions between or below these do not
        // count.
        return position == Position.Sleeping
            || position == Position.Resting
            || position == Position.Sitting;
    }

    /// <summary>Whether a character in that position can see the room at all — resting or better.</summary>
    public static bool SeesTheRoom(Position position)
    {
        // Relies on the enum's order: every position from Resting upward sees, anything lower does
        // not.
        return position >= Position.Resting;
    }

    /// <summary>Whether the character is awake enough to see the room — the same answer for the character as for their position.</summary>
    public static bool SeesTheRoom(Character? character)
    {
        // A null character sees nothing.
        return character is not null && SeesTheRoom(character.Position);
    }
}
