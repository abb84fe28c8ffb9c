using System.Collections.Generic;

namespace SelroVan.Rules.Areas
{
    /// <summary>
    /// Where two zones are written together: which exits cross between one placed zone
    /// and another.
    /// </summary>
    public static class WorldSeams
    {
        // One step per direction - north east south west.
        private static readonly int[] StepX = { 0, 1, 0, -1 };
        private static readonly int[] StepY = { 1, 0, -1, 0 };

        /// <summary>
        /// Exits that cross between two placed zones, as (room vnum, direction). Only an exit
        /// whose far side is a placed room of another zone, one step away in the exit's
        /// direction, counts. Exits within one zone are not seams.
        /// </summary>
        public static HashSet<(int Room, int Direction)> Between(
            IReadOnlyList<PlacedArea> placed)
        {
            // Returns a fresh set even when nothing crosses, so a caller may add to it without
            // touching None.
            var seams = new HashSet<(int, int)>();
            // Fewer than two zones cannot have a seam, so the scan is skipped.
            if (placed == null || placed.Count < 2) return seams;

            // Where each room stands, in world cells, and which zone placed it.
            var cell = new Dictionary<int, (int X, int Y, int Zone)>();
            // First pass: every room gets a world cell before any exit is checked, since an exit
            // may lead into a zone placed later in the list.
            for (int z = 0; z < placed.Count; z++)
            {
                PlacedArea a = placed[z];
                // A zone with no layout has no cells; its rooms are never a seam's near or far
                // side.
                if (a.Area == null || a.Layout == null) continue;
                foreach (RoomData room in a.Area.Rooms)
                {
                    // A room the layout did not place has no cell and is left out.
                    if (!a.Layout.Placements.TryGetValue(room.Vnum, out RoomPlacement plan)) continue;

                    // Layout coordinates are shifted so the layout's minimum sits at the zone's
                    // origin. Example: plan X 7, MinX 5, zone X 20 gives cell X 22. A vnum seen
                    // twice keeps the last zone's cell.
                    cell[room.Vnum] = (plan.X - a.Layout.MinX + a.X,
                                       plan.Y - a.Layout.MinY + a.Y, z);
                }
            }

            for (int z = 0; z < placed.Count; z++)
            {
                PlacedArea a = placed[z];
                if (a.Area == null) continue;

                foreach (RoomData room in a.Area.Rooms)
                {
                    if (!cell.TryGetValue(room.Vnum, out var at)) continue;

                    // Only the four compass exits are examined; any further exits never form a
                    // seam.
                    for (int d = 0; d < 4; d++)
                    {
                        ExitData exit = room.Exits[d];
                        if (exit == null || !cell.TryGetValue(exit.ToVnum, out var to)) continue;
                        // Exits inside one zone are not seams.
                        if (to.Zone == at.Zone) continue;
                        // The far room must sit exactly one step away in the exit's direction, so
                        // a cross-zone exit that jumps elsewhere is ignored.
                        if (to.X != at.X + StepX[d] || to.Y != at.Y + StepY[d]) continue;
                        seams.Add((room.Vnum, d));
                    }
                }
            }
            return seams;
        }

        /// <summary>An empty set, for callers with nothing to mark.</summary>
        public static readonly HashSet<(int, int)> None = new HashSet<(int, int)>();
    }
}
