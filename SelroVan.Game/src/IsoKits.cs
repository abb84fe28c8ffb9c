using SelroVan.Rules.Areas;

namespace SelroVan.Game
{
    /// <summary>
    /// What an edge of one sector reads as against another.
    /// </summary>
    public static class IsoKits
    {
        /// <summary>The interior sectors, whose edges read as timber.</summary>
        public static readonly int[] InteriorSectors = { 0, 8, 20 };

        public static bool IsInterior(int sector)
        {
            foreach (int s in InteriorSectors) if (s == sector) return true;
            return false;
        }

        /// <summary>Sectors 6 and 7 are water.</summary>
        public static bool IsWater(int sector)
        {
            return sector == 6 || sector == 7;
        }

        /// <summary>The kit a sector's edges read as.</summary>
        public static IsoKit KitFor(int sector)
        {
            if (IsInterior(sector)) return IsoKit.Timber;
            switch (sector)
            {
                case 1: return IsoKit.Plaster;
                case 3: return IsoKit.Trees;
                case 2:
                // Several sectors can share one kit.
                case 11: return IsoKit.Hedge;
                case 4:
                case 5: return IsoKit.Rock;
                default: return IsoKit.None;
            }
        }

        public const int MaterialReach = 3;

        /// <summary>
        /// The rule applied by both ends of an edge: an interior viewer sees
        /// timber, a face onto an interior reads as plaster; water against land
        /// takes the land's kit, else a bank; otherwise the higher-ranked kit.
        /// </summary>
        public static IsoKit KitForFace(int viewerSector, int farSector)
        {
            // Interior wins first, so an interior viewer reads timber even against water.
            if (IsInterior(viewerSector)) return IsoKit.Timber;
            if (IsInterior(farSector)) return IsoKit.Plaster;
            // Two water sectors meeting are one body of water and show no face.
            bool viewerWater = IsWater(viewerSector);
            bool farWater = IsWater(farSector);
            if (viewerWater && farWater) return IsoKit.None;
            if (viewerWater || farWater)
            {
                // Water takes the land side's kit. It falls back to a bank only when that land has
                // no kit.
                IsoKit water = KitFor(viewerWater ? farSector : viewerSector);
                return water != IsoKit.None ? water : IsoKit.Bank;
            }
            IsoKit mine = KitFor(viewerSector);
            IsoKit theirs = KitFor(farSector);
            // Ties favour the viewer's kit. The result depends on the IsoKit enum's numeric order,
            // so reordering that enum changes which kit wins.
            return (int)mine >= (int)theirs ? mine : theirs;
        }

        /// <summary>
        /// The sector of the first ground cell within <see cref="MaterialReach"/>
        /// steps in the given direction, passing only through closed cells;
        /// -1 when there is none.
        /// </summary>
        public static int SectorToward(System.Func<int, int, CellKind> kind, System.Func<int, int, int> sector,
                                       int x, int y, int dx, int dy)
        {
            // Example: with Closed at one and two steps out and Ground at three, this returns the
            // sector at three steps. At four or more steps, or past any Open cell, it returns -1.
            for (int step = 1; step <= MaterialReach; step++)
            {
                CellKind beyond = kind(x + dx * step, y + dy * step);
                if (beyond == CellKind.Floor) return sector(x + dx * step, y + dy * step);
                // Any cell that is neither ground nor closed ends the search.
                if (beyond != CellKind.Wall) break;
            }
            return -1;
        }

        public static char Letter(IsoKit kit)
        {
            switch (kit)
            {
                case IsoKit.Trees: return 'T';
                case IsoKit.Hedge: return 'H';
                case IsoKit.Bank: return 'B';
                case IsoKit.Plaster: return 'P';
                case IsoKit.Rock: return 'R';
                case IsoKit.Timber: return 'W';
                // A kit-less edge needs a distinct letter or its outline
                // silently does not exist.
                default: return '-';
            }
        }
    }
}
