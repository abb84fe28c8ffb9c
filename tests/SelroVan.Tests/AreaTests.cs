/*
 * Checks four rule pieces through their own calls: the area loader reading a folder of area files,
 * the walk grid with the path finder, window clamping, and the war ledger with trophy counts. Each
 * test builds its own input, so none needs the running game. The loader test writes its files to a
 * fresh temporary folder and deletes it afterwards. Warscore is reached through static calls, so
 * its state carries between tests and the war test clears it first.
 */
using System.Collections.Generic;
using System.IO;
using SelroVan.Rules;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Movement;
using SelroVan.Rules.Ui;
using SelroVan.Rules.War;
using Xunit;

namespace SelroVan.Tests
{
    public class AreaTests
    {
        // One room, in a file of its own.
        private const string SmallArea =
            "#AREA\ntests.are~\nTest Hall~\nTesters~\n9100 9199\n\n" +
            "#ROOMS\n#9101\nEast Hall~\nA plain hall.\n~\n0 0 1\nS\n#0\n\n#$\n";

        [Fact]
        public void ABrokenAreaFileIsReportedAndTheOthersStillLoad()
        {
            // A new Guid in the name keeps repeated or parallel runs out of each other's files.
            string folder = Path.Combine(Path.GetTempPath(), "selrovan-areas-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "tests.are"), SmallArea);
                // A room with a field letter the reader does not know: that file fails, the good one still loads.
                File.WriteAllText(Path.Combine(folder, "broken.are"), "#ROOMS\n#9150\nBad~\n~\n0 0 0\nX\n#0\n#$\n");
                // One file failing must not stop the rest: the good file's room 9101 is still
                // described afterwards.
                AreaLoadReport mixed = AreaLoader.LoadAll(folder);

                Assert.Equal(1, mixed.Areas);
                Assert.True(WorldRooms.TryDescribe(9101, out _));
                Assert.Single(mixed.Failures);
                // The failure text starts with the file's name, so a report shows which file
                // broke.
                Assert.StartsWith("broken.are", mixed.Failures[0]);
            }
            finally
            {
                // Runs even when an assertion throws, so no temporary folder is left behind.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void WalkGridBlocksCellsAndPathsGoRoundThem()
        {
            var grid = new WalkGrid(6, 6, 1f, 0f, 0f);
            // A wall down column 2, open only at the top row.
            grid.Fill(new GridPoint(2, 0), new GridPoint(2, 4), SectorType.Inside, blocked: true);

            Assert.Equal(new GridPoint(2, 3), grid.CellAt(2.4f, 2.6f));
            Assert.True(grid.IsBlocked(new GridPoint(2, 1)));
            // A cell outside the grid counts as blocked.
            Assert.True(grid.IsBlocked(new GridPoint(-1, 0)));
            // At x 1.2 a radius of 0.45 reaches 1.65 and touches the wall column; at 0.5 it
            // reaches only 0.95, which is clear.
            Assert.False(grid.IsAreaClear(1.2f, 1f, 0.45f));
            Assert.True(grid.IsAreaClear(0.5f, 1f, 0.45f));
            // The straight line along row 0 crosses the wall at column 2.
            Assert.False(grid.IsPathClear(0f, 0f, 4f, 0f));

            // Beside the wall's end, the open diagonal that would cut its corner is not offered.
            var next = new List<GridPoint>();
            // A diagonal step from (3, 4) to (2, 5) would slip past the corner of the wall cell
            // (2, 4), so only the straight step up is offered.
            grid.Neighbours(new GridPoint(3, 4), next);
            Assert.Contains(new GridPoint(3, 5), next);
            Assert.DoesNotContain(new GridPoint(2, 5), next);

            var path = new List<GridPoint>();
            Assert.True(new PathFinder().TryFindPath(grid, new GridPoint(0, 0), new GridPoint(4, 0), path));
            // Row 5 is the only gap in the wall, so any path from (0, 0) to (4, 0) must pass
            // through (2, 5).
            Assert.Contains(new GridPoint(2, 5), path);
        }

        [Fact]
        public void AWindowDraggedPastTheEdgeStaysOnTheSurfaceAndANonsensePlaceIsRefused()
        {
            LayoutPoint clamped = WindowLayout.Clamp(new LayoutBox(-50f, 580f, 200f, 100f), new LayoutPoint(800f, 600f));
            Assert.Equal(0f, clamped.X);
            // The box is 100 high, so 500 is the largest y that keeps it inside a 600 surface; the
            // x of -50 is pulled back to 0.
            Assert.Equal(500f, clamped.Y);
            Assert.False(WindowLayout.Sane(new LayoutPoint(float.NaN, 0.5f)));
        }

        [Fact]
        public void WarKillsTallyBothSidesAndTrophiesIgnoreCase()
        {
            Warscore.Clear();
            // One kill at the legend level moves the tally by 2 for the killer's side and by -2
            // for the victim's.
            Warscore.RecordKill(Kingdom.Tier, Kingdom.Kael, Warscore.LegendLevel);
            Assert.Equal(2, Warscore.Total(Kingdom.Tier));
            Assert.Equal(-2, Warscore.Total(Kingdom.Kael));
            WarWipeVerb.ClearLive(WarWipeVerb.Parse("ledger"));
            Assert.Equal(0, Warscore.Of(Kingdom.Tier).Killed);

            var trophy = new TrophyList();
            trophy.Record("Bob");
            // "Bob" and "bob" are one entry: the second record returns a count of 2 and the list
            // still holds one name.
            Assert.Equal(2, trophy.Record("bob"));
            Assert.Equal(1, trophy.Count);
        }
    }
}
