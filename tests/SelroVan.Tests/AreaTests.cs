using System.Collections.Generic;
using System.IO;
using SelroVan.Rules;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Items;
using SelroVan.Rules.Movement;
using SelroVan.Rules.Reports;
using SelroVan.Rules.Ui;
using SelroVan.Rules.War;
using Xunit;

namespace SelroVan.Tests
{
    public class AreaTests
    {
        // Two rooms joined east-west, a guard, a shopkeeper with a shop, a sword, and resets.
        private const string SmallArea =
            "#AREA\ntests.are~\nTest Hall~\nTesters~\n9100 9199\n\n" +
            "#MOBILES\n" +
            "#9100\nguard~\na guard~\nA guard stands here.\n~\nHe looks tough.\n~\nhuman~\n" +
            "A 0 0 0\n5 0 2d8+10 1d1+0 1d4+0 punch\n0 0 0 0\n0 0 0 0\nstand stand male 0\n0 0 medium flesh\n" +
            "#9101\nkeeper~\nthe keeper~\nThe keeper waits here.\n~\nShe sells things.\n~\nhuman~\n" +
            "A 0 0 0\n5 0 2d8+10 1d1+0 1d4+0 punch\n0 0 0 0\n0 0 0 0\nstand stand female 0\n0 0 medium flesh\n" +
            "#0\n\n" +
            "#OBJECTS\n" +
            "#9100\nsword~\na test sword~\nA test sword lies here.~\nsteel~\nweapon 0 AN\nsword 2 5 slash 0\n1 5 100 P\n" +
            "#0\n\n" +
            "#ROOMS\n" +
            "#9100\nWest Hall~\nA plain hall.\n~\n0 0 0\nD1\n~\n~\n0 0 9101\nS\n" +
            "#9101\nEast Hall~\nAnother hall.\n~\n0 0 1\nD3\n~\n~\n0 0 9100\nS\n" +
            "#0\n\n" +
            "#RESETS\nM 0 9100 1 9100 1\nO 0 9100 1 9101\nS\n\n" +
            "#SHOPS\n9101 5 9 0 0 0 120 80 0 23\n0\n\n#$\n";

        [Fact]
        public void LoaderRegistersAnAreaAndReportsABrokenFileWithoutStopping()
        {
            string folder = Path.Combine(Path.GetTempPath(), "selrovan-areas-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "tests.are"), SmallArea);
                AreaLoadReport clean = AreaLoader.LoadAll(folder);

                Assert.Equal(1, clean.Areas);
                Assert.Empty(clean.Failures);
                Assert.True(WorldRooms.TryDescribe(9101, out RoomData east));
                Assert.Equal(9100, east.Exits[(int)Exit.West].ToVnum);
                Assert.True(MobCatalog.TryGet(9101, out MobTemplate keeper));
                Assert.True(keeper.Shop.Trades(ItemType.Weapon));
                Assert.True(ItemCatalog.TryGet(9100, out _));

                // A room with a field letter the reader does not know: that file fails, the good one still loads.
                File.WriteAllText(Path.Combine(folder, "broken.are"), "#ROOMS\n#9150\nBad~\n~\n0 0 0\nX\n#0\n#$\n");
                AreaLoadReport mixed = AreaLoader.LoadAll(folder);

                Assert.Equal(1, mixed.Areas);
                Assert.Single(mixed.Failures);
                Assert.StartsWith("broken.are", mixed.Failures[0]);
            }
            finally
            {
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
            Assert.True(grid.IsBlocked(new GridPoint(-1, 0)));
            Assert.False(grid.IsAreaClear(1.2f, 1f, 0.45f));
            Assert.True(grid.IsAreaClear(0.5f, 1f, 0.45f));
            Assert.False(grid.IsPathClear(0f, 0f, 4f, 0f));

            // Beside the wall's end, the open diagonal that would cut its corner is not offered.
            var next = new List<GridPoint>();
            grid.Neighbours(new GridPoint(3, 4), next);
            Assert.Contains(new GridPoint(3, 5), next);
            Assert.DoesNotContain(new GridPoint(2, 5), next);

            var path = new List<GridPoint>();
            Assert.True(new PathFinder().TryFindPath(grid, new GridPoint(0, 0), new GridPoint(4, 0), path));
            Assert.Contains(new GridPoint(2, 5), path);
        }

        [Fact]
        public void ReportIsFiledWithWhoAndWhereButNotWhenEmpty()
        {
            var filer = new Character { Name = "Filer", Account = "filer", Level = 7, X = 3f, Y = 4f };

            ReportResult filed = ReportVerbs.File(filer, ReportKind.Typo, "  teh door\r\n", "2024-01-01T00:00:00Z", "1.0");
            Assert.True(filed.Filed);
            Assert.Equal("teh door", filed.Report.Body);
            Assert.Equal("filer", filed.Report.Account);
            Assert.Equal(ReportKind.Typo, ReportVerbs.KindOf("TYPO"));

            Assert.False(ReportVerbs.File(filer, ReportKind.Bug, "   ", "", "").Filed);
        }

        [Fact]
        public void WindowPlaceSurvivesAResizeAndStaysOnTheSurface()
        {
            LayoutPoint fraction = WindowLayout.Fraction(new LayoutPoint(300f, 100f), new LayoutPoint(200f, 100f), new LayoutPoint(800f, 600f));
            LayoutPoint corner = WindowLayout.Restore(fraction, new LayoutPoint(200f, 100f), new LayoutPoint(1400f, 1100f));
            Assert.Equal(600f, corner.X, 3);
            Assert.Equal(200f, corner.Y, 3);

            LayoutPoint clamped = WindowLayout.Clamp(new LayoutBox(-50f, 580f, 200f, 100f), new LayoutPoint(800f, 600f));
            Assert.Equal(0f, clamped.X);
            Assert.Equal(500f, clamped.Y);
            Assert.False(WindowLayout.Sane(new LayoutPoint(float.NaN, 0.5f)));
        }

        [Fact]
        public void WarKillsTallyBothSidesAndTrophiesIgnoreCase()
        {
            Warscore.Clear();
            Warscore.RecordKill(Kingdom.Tier, Kingdom.Kael, Warscore.LegendLevel);
            Assert.Equal(2, Warscore.Total(Kingdom.Tier));
            Assert.Equal(-2, Warscore.Total(Kingdom.Kael));
            WarWipeVerb.ClearLive(WarWipeVerb.Parse("ledger"));
            Assert.Equal(0, Warscore.Of(Kingdom.Tier).Killed);

            var trophy = new TrophyList();
            trophy.Record("Bob");
            Assert.Equal(2, trophy.Record("bob"));
            Assert.Equal(1, trophy.Count);
        }
    }
}
