namespace SelroVan.Rules.Movement;

using System;

/// <summary>
/// Moves a wanted spot to the nearest place a character of a given radius can stand on the walk grid.
/// </summary>
public static class Placement
{
    /// <summary>
    /// How many rings of cells around the wanted one are searched by default.
    /// </summary>
    public const int DefaultSearchCells = 5;

    /// <summary>
    /// Finds a clear spot for a disc of <paramref name="radius"/> as near as possible to (<paramref name="wantX"/>,
    /// <paramref name="wantY"/>): the spot itself if it is clear, else the nearest clear cell centre on the first ring of cells
    /// around it that has one, out to <paramref name="searchCells"/> rings.
    /// </summary>
    /// <returns>
    /// Whether a spot was found; when not, <paramref name="x"/> and <paramref name="y"/> are the wanted spot.
    /// </returns>
    public static bool TryClearNear(WalkGrid grid, float wantX, float wantY, out float x, out float y,
            float radius, int searchCells = DefaultSearchCells)
    {
        x = wantX;
        y = wantY;
        if (grid is null) return false;
        // The wanted spot itself wins whenever it is clear, even if a cell centre lies nearer.
        if (grid.IsAreaClear(wantX, wantY, radius)) return true;

        var centre = grid.CellAt(wantX, wantY);
        for (var distance = 1; distance <= searchCells; distance++)
        {
            var found = false;
            var bestX = 0f;
            var bestY = 0f;
            var bestDistanceSq = float.MaxValue;

            for (var dy = -distance; dy <= distance; dy++)
            for (var dx = -distance; dx <= distance; dx++)
            {
                // Only cells on the square ring at exactly this distance are tried; the inner
                // rings were searched already.
                if (Math.Abs(dx) != distance && Math.Abs(dy) != distance) continue; // the ring's edge only

                var cell = new GridPoint(centre.X + dx, centre.Y + dy);
                if (!grid.InBounds(cell)) continue;

                grid.CellCentre(cell, out var candidateX, out var candidateY);
                if (!grid.IsAreaClear(candidateX, candidateY, radius)) continue;

                var distanceSq = (candidateX - wantX) * (candidateX - wantX) + (candidateY - wantY) * (candidateY - wantY);
                // On equal distances the first cell tried is kept.
                if (distanceSq >= bestDistanceSq) continue;

                bestDistanceSq = distanceSq;
                bestX = candidateX;
                bestY = candidateY;
                found = true;
            }

            // An empty ring widens the search; the first ring with any clear cell ends it, even if
            // a farther ring holds a nearer point.
            if (!found) continue;

            x = bestX;
            y = bestY;
            return true;
        }

        return false;
    }
}
