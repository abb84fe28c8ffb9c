using System.Collections.Generic;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;

namespace SelroVan.Rules.Commands
{
    /// <summary>
    /// look: the room the looker stands in — its name, its description, the exits out of it,
    /// what lies on its floor and who else is in it. A query: the result is the lines to send.
    /// </summary>
    public static class LookVerb
    {
        /// <summary>Seen below sleeping.</summary>
        public const string Stars = "You can't see anything but stars!";
        /// <summary>Seen asleep.</summary>
        public const string Asleep = "You can't see anything, you're sleeping!";
        /// <summary>Seen blind.</summary>
        public const string Blind = "You can't see a thing!";
        /// <summary>Seen in a dark room in place of its name and floor.</summary>
        public const string PitchBlack = "It is pitch black ... ";
        /// <summary>Seen outside every room.</summary>
        public const string Nowhere = "You are nowhere at all.";

        /// <summary>
        /// The room around <paramref name="looker"/>, with the characters of
        /// <paramref name="everyone"/> who stand in it. Staff also read the room's number.
        /// </summary>
        public static List<string> Look(Character looker, IEnumerable<Character> everyone, bool isStaff)
        {
            List<string> lines = new List<string>();
            if (looker == null) return lines;

            // Below sleeping nothing is seen; asleep, only that one is asleep.
            if (looker.Position < Position.Sleeping) { lines.Add(Stars); return lines; }
            if (looker.Position == Position.Sleeping) { lines.Add(Asleep); return lines; }
            if (looker.IsAffectedBy(AffFlags.Blind)) { lines.Add(Blind); return lines; }
            if (WeatherEffects.Outdoors(looker) == Precipitation.Blizzard)
            {
                lines.Add(WeatherEffects.BlizzardLook);
                return lines;
            }

            int here = Sightlines.RoomOf(looker);
            RoomData room;
            if (here == Sightlines.Nowhere || !WorldRooms.TryDescribe(here, out room) || room == null)
            {
                lines.Add(Nowhere);
                return lines;
            }

            List<Character> present = In(here, everyone);
            // The looker's own light counts even when the caller's list leaves them out.
            if (!present.Contains(looker)) present.Add(looker);
            bool dark = Darkness.IsRoomDark(here, present) && !Visibility.CanSeeInTheDark(looker);

            if (dark)
            {
                lines.Add(PitchBlack);
            }
            else
            {
                string name = string.IsNullOrWhiteSpace(room.Name) ? "Somewhere" : room.Name.Trim();
                lines.Add(isStaff ? name + " [Room " + here + "]" : name);
                if (!string.IsNullOrWhiteSpace(room.Description)) lines.Add("  " + room.Description.Trim());
                lines.Add(ExitLine(room));

                foreach (GroundItem lying in Ground.All)
                {
                    int itemRoom;
                    if (lying.Item == null || !WorldRooms.TryRoomAt(lying.X, lying.Y, out itemRoom) || itemRoom != here)
                        continue;
                    // Invisible things stay unseen without detect invis (or the holy light).
                    if ((lying.Item.Template.ExtraFlags & ItemExtraFlags.Invis) != 0
                        && !looker.IsAffectedBy(AffFlags.DetectInvis)
                        && !(!looker.IsNpc && looker.PlayerFlags.HasFlag(PlrFlags.HolyLight)))
                        continue;
                    lines.Add("     " + ItemListing.Describe(looker, lying.Item));
                }
            }

            // In the dark only those the looker can still make out are shown.
            foreach (Character other in present)
            {
                if (ReferenceEquals(other, looker) || !Visibility.CanSee(looker, other)) continue;
                lines.Add(Capitalise(Act.NameOf(looker, other)) + " " + Doing(other));
            }

            return lines;
        }

        /// <summary>"[Exits: north east]" — the doors that lead to a room the world knows.</summary>
        public static string ExitLine(RoomData room)
        {
            List<string> open = new List<string>();
            for (int door = 0; door < room.Exits.Length && door < Directions.Length; door++)
            {
                ExitData exit = room.Exits[door];
                RoomData destination;
                if (exit == null || !WorldRooms.TryDescribe(exit.ToVnum, out destination) || destination == null)
                    continue;
                open.Add(Directions[door]);
            }
            return "[Exits: " + (open.Count == 0 ? "none" : string.Join(" ", open)) + "]";
        }

        /// <summary>What a character in the room is seen doing, by position.</summary>
        public static string Doing(Character other)
        {
            switch (other.Position)
            {
                case Position.Dead: return "is lying here, dead.";
                case Position.Mortal: return "is lying here, mortally wounded.";
                case Position.Incap: return "is lying here incapacitated.";
                case Position.Stunned: return "is lying here stunned.";
                case Position.Sleeping: return "is sleeping here.";
                case Position.Resting: return "is resting here.";
                case Position.Sitting: return "is sitting here.";
                case Position.Fighting: return "is here, fighting.";
                default: return "is here.";
            }
        }

        /// <summary>Everyone of <paramref name="everyone"/> standing in the room.</summary>
        private static List<Character> In(int vnum, IEnumerable<Character> everyone)
        {
            List<Character> found = new List<Character>();
            if (everyone == null) return found;
            foreach (Character character in everyone)
            {
                if (character != null && Sightlines.RoomOf(character) == vnum && !found.Contains(character))
                    found.Add(character);
            }
            return found;
        }

        private static string Capitalise(string word)
        {
            return string.IsNullOrEmpty(word) ? word : char.ToUpperInvariant(word[0]) + word.Substring(1);
        }

        /// <summary>The door names in <see cref="Exit"/> order.</summary>
        private static readonly string[] Directions = { "north", "east", "south", "west", "up", "down" };
    }
}
