/*
 * Answers the where command within the actor's area. With no argument it lists visible, non-enemy
 * players in that area by room name. With a name it searches the same area, NPCs included, and
 * reports the one match WorldLocator.Find picks. Areas and room names come from coordinate lookups
 * in WorldRooms, and a failed lookup gives an empty string.
 */
using SelroVan.Rules.Admin;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Groups;
using SelroVan.Rules.Messaging;
using System.Collections.Generic;

namespace SelroVan.Rules.Commands;

public static class WhereVerb
{
    public const string PlayersNearYou = "Players near you:";
    public const string None = "None";
    public const string NotFound = "You didn't find any {0}.";

    public static List<string> Where(Character? actor, string? argument, IEnumerable<Character> everyone)
    {
        var lines = new List<string>();

        if (actor == null)
        {
            return lines;
        }

        // Areas are matched by string compare, so an actor whose lookup failed matches every other
        // character whose lookup also failed.
        string area = AreaOf(actor);

        string target = (argument ?? "").Trim();

        // Bare `where` lists players nearby; `where <name>` pinpoints one.
        if (target.Length == 0)
        {
            lines.Add(PlayersNearYou);

            bool any = false;

            foreach (Character ch in everyone)
            {
                if (ch == null || ch.IsNpc || AreaOf(ch) != area)
                {
                    continue;
                }

                if (!Visibility.CanSee(actor, ch))
                {
                    continue;
                }

                if (Hostility.AreEnemies(actor, ch))
                {
                    continue;
                }

                any = true;
                lines.Add(Line(ch.Name, RoomNameOf(ch)));
            }

            if (!any)
            {
                lines.Add(None);
            }

            return lines;
        }

        var candidates = new List<Character>();

        foreach (Character ch in everyone)
        {
            if (ch == null || AreaOf(ch) != area)
            {
                continue;
            }

            // The named search also skips anyone hidden or sneaking, which the bare listing does
            // not check.
            if (ch.IsAffectedBy(AffFlags.Hide) || ch.IsAffectedBy(AffFlags.Sneak))
            {
                continue;
            }

            if (!Visibility.CanSee(actor, ch))
            {
                continue;
            }

            if (Hostility.AreEnemies(actor, ch))
            {
                continue;
            }

            candidates.Add(ch);
        }

        Character? found = WorldLocator.Find(target, candidates);

        if (found == null)
        {
            lines.Add(string.Format(NotFound, target));

            return lines;
        }

        // The found character is named as the actor sees them via Act.NameOf, while the bare
        // listing prints raw names.
        lines.Add(Line(Act.NameOf(actor, found), RoomNameOf(found)));

        return lines;
    }

    public static string Line(string name, string room)
    {
        // Pads the name to 28 characters so that room names line up in one column.
        return string.Format("{0,-28} {1}", name, room);
    }

    public static string AreaOf(Character? who)
    {
        if (who == null || !WorldRooms.TryAreaAt(who.X, who.Y, out string area))
        {
            return "";
        }

        return area;
    }

    public static string RoomNameOf(Character? who)
    {
        if (who == null)
        {
            return "";
        }

        if (!WorldRooms.TryRoomAt(who.X, who.Y, out int vnum))
        {
            return "";
        }

        if (!WorldRooms.TryDescribe(vnum, out RoomData room) || room == null)
        {
            return "";
        }

        return (room.Name ?? "").Trim();
    }
}
