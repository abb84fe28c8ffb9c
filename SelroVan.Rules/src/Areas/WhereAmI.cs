using System.Globalization;

namespace SelroVan.Rules.Areas
{
    /// <summary>
    /// `whereami`: where the character is standing -- position, room, cell, area
    /// and the room's stairways.
    /// </summary>
    public static class WhereAmI
    {
        public static string Describe(Character self, int roomSize)
        {
            if (self == null) return "You are nowhere at all.";

            string position = "x " + Number(self.X) + ", y " + Number(self.Y);

            // A room's name, cell, area and stairs are only shown once a room is found at the
            // position; otherwise the result is the position alone.
            if (!WorldRooms.TryRoomAt(self.X, self.Y, out int roomVnum))
                return position + " -- and no loaded room covers that. Between floors, or outside the world.";

            string place = string.Format("{0} -- room {1}", position, roomVnum);

            if (WorldRooms.TryDescribe(roomVnum, out RoomData data)
                && data != null && !string.IsNullOrWhiteSpace(data.Name))
                place += " (" + data.Name.Trim() + ")";

            if (WorldRooms.TryCellIn(roomVnum, self.X, self.Y, out int cellX, out int cellY))
                place += string.Format(", cell {0},{1}", cellX, cellY);

            if (WorldRooms.TryAreaOf(roomVnum, out string areaFile) && !string.IsNullOrEmpty(areaFile))
                place += ", in " + areaFile;

            // Stairs.Summary formats with the current culture, so this part can differ between
            // machines even though the position does not.
            string stairs = Stairs.Summary(roomVnum, roomSize);
            if (!string.IsNullOrEmpty(stairs)) place += ". " + stairs;

            return place;
        }

        /// <remarks>
        /// The invariant culture, whole or to two places: this is a diagnostic people
        /// paste into bug reports and compare across machines.
        /// </remarks>
        static string Number(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);
    }
}
