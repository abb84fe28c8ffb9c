using SelroVan.Rules.Areas;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Items;
using SelroVan.Rules.Movement;

namespace SelroVan.Rules
{
    /// <summary>
    /// Where the shadows are. Whether a room is dark depends on the lights the
    /// people in it carry as well as on the room itself, so the crowd is passed
    /// in rather than asking about the room alone.
    /// </summary>
    public static class Darkness
    {
        /// <summary>
        /// A light among <paramref name="nearby"/> overrides the room, so the
        /// lights are consulted before the room flags. After that a Dark room is
        /// dark, inside and city sectors are lit, and anywhere else is dark at night.
        /// An unknown room is never dark.
        /// </summary>
        public static bool IsRoomDark(int roomVnum, System.Collections.Generic.IEnumerable<Character> nearby = null)
        {
            // A vnum with no room description is treated as lit, before the carried lights are
            // even consulted.
            if (!WorldRooms.TryDescribe(roomVnum, out RoomData room))
                return false;

            // Null means nobody present decides either way; a value is final and skips the room
            // flags and the clock.
            bool? lit = Light.DarknessFrom(nearby);
            if (lit.HasValue)
                return lit.Value;

            // The Dark flag wins over the sector, so a dark city room stays dark by day and night.
            if (Flags(room).HasFlag(RoomFlags.Dark))
                return true;

            SectorType sector = (SectorType)room.Sector;
            if (sector == SectorType.Inside || sector == SectorType.City)
                return false;

            // Only outdoor sectors reach the clock, so their darkness follows the hour.
            return WorldClock.IsNight;
        }

        /// <summary>
        /// Whether the room counts as outdoors for the sun: true unless it carries
        /// the Indoors flag, and true for a room that cannot be found.
        /// </summary>
        public static bool IsOutside(int roomVnum)
        {
            // An unknown room counts as outdoors, so sun checks still apply to a character whose
            // room cannot be found.
            if (!WorldRooms.TryDescribe(roomVnum, out RoomData room))
                return true;
            return !Flags(room).HasFlag(RoomFlags.Indoors);
        }

        private static RoomFlags Flags(RoomData room) => (RoomFlags)room.RoomFlags;
    }
}
