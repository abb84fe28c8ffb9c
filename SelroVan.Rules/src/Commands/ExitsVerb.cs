/*
 * Lists the exits of the room at the looker's coordinates. Blindness or a blizzard stops the
 * listing. Each exit leading to a room that WorldRooms can describe is printed by direction. The
 * destination name is replaced with "Too dark to tell" when Darkness reports the room dark, given
 * the characters standing in it. showVnum adds room numbers to the header and to each line.
 */
using System;
using System.Collections.Generic;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Commands
{
    public static class ExitsVerb
    {
        public const string Blind = "You can't see a thing!";
        public const string Nowhere = "You are nowhere at all.";
        public const string None = "None.";

        public static List<string> Exits(Character looker, IEnumerable<Character> world, bool showVnum = false)
        {
            List<string> lines = new List<string>();
            if (looker == null) { return lines; }

            if (looker.IsAffectedBy(AffFlags.Blind))
            {
                lines.Add(Blind);
                return lines;
            }

            // Weather is checked before the room lookup, so a blizzard hides the exits even in a
            // room that exists.
            if (WeatherEffects.Outdoors(looker) == Precipitation.Blizzard)
            {
                lines.Add("You can't see anything in the blizzard.");
                return lines;
            }

            int here;
            RoomData room;
            if (!WorldRooms.TryRoomAt(looker.X, looker.Y, out here) || !WorldRooms.TryDescribe(here, out room))
            {
                lines.Add(Nowhere);
                return lines;
            }

            lines.Add(showVnum ? string.Format("Obvious exits from room {0}:", here) : "Obvious exits:");

            bool any = false;
            // The loop is bounded by both arrays, so exit slots past the six named directions are
            // never shown. Slot index selects the direction name.
            for (int d = 0; d < Directions.Length && d < room.Exits.Length; d++)
            {
                ExitData exit = room.Exits[d];
                if (exit == null) { continue; }

                RoomData destination;
                // Exits to rooms that cannot be described are skipped and do not count toward any.
                if (!WorldRooms.TryDescribe(exit.ToVnum, out destination) || destination == null) { continue; }

                any = true;
                // In rescans the whole world list for each shown exit to find who stands in the
                // destination.
                string name = Darkness.IsRoomDark(exit.ToVnum, In(exit.ToVnum, world))
                    ? "Too dark to tell" : Name(destination);
                // The direction is left-aligned in five characters, so "Up" is padded to match
                // "North" and "South".
                string line = string.Format("{0,-5} - {1}", Capitalise(Directions[d]), name);
                if (showVnum) { line += string.Format(" (room {0})", exit.ToVnum); }
                lines.Add(line);
            }

            if (!any) { lines.Add(None); }
            return lines;
        }

        /// <summary>
        /// A null world gives an empty list. Characters whose coordinates map to no room are left
        /// out.
        /// </summary>
        private static List<Character> In(int vnum, IEnumerable<Character> world)
        {
            List<Character> list = new List<Character>();
            if (world == null) { return list; }

            foreach (Character character in world)
            {
                int here;
                if (character != null && WorldRooms.TryRoomAt(character.X, character.Y, out here) && here == vnum)
                {
                    list.Add(character);
                }
            }

            return list;
        }

        /// <summary>
        /// A blank room name shows as "somewhere".
        /// </summary>
        private static string Name(RoomData room)
        {
            return string.IsNullOrWhiteSpace(room.Name) ? "somewhere" : room.Name.Trim();
        }

        private static string Capitalise(string word)
        {
            return string.IsNullOrEmpty(word) ? word : char.ToUpperInvariant(word[0]) + word.Substring(1);
        }

        /// <summary>
        /// Index order here is the order of the exit slots in RoomData.Exits.
        /// </summary>
        private static readonly string[] Directions = { "north", "east", "south", "west", "up", "down" };
    }
}
