/*
 * Answers the up and down commands with a hint about where the stairs stand, without moving the
 * character. It finds the room at the character's coordinates, checks the matching exit, and names
 * the wall that Stairs.WallOf reports.
 */
using SelroVan.Rules.Areas;

namespace SelroVan.Rules.Commands;

public static class VerticalVerbs
{
    public const string NoWay = "Alas, you cannot go that way.";

    public const string Nowhere = "You are nowhere.";

    public static string Up(Character? who)
    {
        return Answer(who, Stairway.Up);
    }

    public static string Down(Character? who)
    {
        return Answer(who, Stairway.Down);
    }

    private static string Answer(Character? who, Stairway which)
    {
        if (who == null)
        {
            return Nowhere;
        }

        if (!WorldRooms.TryRoomAt(who.X, who.Y, out int vnum))
        {
            return Nowhere;
        }

        if (!WorldRooms.TryDescribe(vnum, out RoomData room))
        {
            return Nowhere;
        }

        int slot = which == Stairway.Up ? (int)Exit.Up : (int)Exit.Down;
        ExitData? exit = room.Exits != null && slot < room.Exits.Length ? room.Exits[slot] : null;

        // An exit that is missing, or that points to room number 0 or below, counts as no way.
        if (exit == null || exit.ToVnum <= 0)
        {
            return NoWay;
        }

        int wall = Stairs.WallOf(vnum, which, WorldRooms.RoomCells);
        // Wall indexes 0 to 3 map to north, east, south and west, and any other value falls back
        // to north.
        string side = Walls[wall < 0 || wall > 3 ? 0 : wall];

        if (which == Stairway.Up)
        {
            return $"The stairs up are against the {side} wall. Walk onto them to climb.";
        }

        return $"The stairs down are against the {side} wall. Walk onto them to descend.";
    }

    private static readonly string[] Walls = { "north", "east", "south", "west" };
}
