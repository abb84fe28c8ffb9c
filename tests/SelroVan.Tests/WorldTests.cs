using System.IO;
using System.Linq;
using Mirror;
using SelroVan.Game;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Movement;
using UnityEngine;
using Xunit;

namespace SelroVan.Tests
{
    /// <summary>The world's walls and scenery: the rooms on the walk grid, the saved props, the world editor.</summary>
    public sealed class WorldTests
    {
        // One piece of temple ruins and one wall cell in the West Gate, as the editor saves them.
        private const string Props = "#PROPSDATA\ncrossroads.are~\n1~\n#0\n\n#ROOM 51020\n#MASK\n.......\n.......\n.......\n"
            + ".......\n.......\n...#...\n.......\n~\n#DECOR\nruins.arch.temple 3 5\n~\n#END\n\n#0\n";

        [Fact]
        public void TheTradingPostIsWalledWhereItHasNoExit()
        {
            using var run = new GameRun(GameRun.Host);
            WalkGrid grid = WorldGrid.Active.Grid;
            WorldRooms.TryCentreOf(51001, out (float X, float Y) post);

            // Moving +3 on Y from the room's centre is still walkable, but +4 is not, while -5 is
            // walkable, so that side is walled and the opposite side stays open.
            Assert.True(grid.IsWalkable(post.X, post.Y + 3f));
            Assert.False(grid.IsWalkable(post.X, post.Y + 4f));
            Assert.True(grid.IsWalkable(post.X, post.Y - 5f));
        }

        [Fact]
        public void EveryMobileTheResetsPlaceStandsClearOfTheWalls()
        {
            // The server mode runs the resets, so every placed mobile's footprint radius around
            // its position must be clear of walls; the name is the message shown on failure.
            using var run = new GameRun("--server");

            foreach (CharacterView view in CharacterRegistry.All)
                Assert.True(WorldGrid.Active.Grid.IsAreaClear(view.Character.X, view.Character.Y, Footprint.RadiusOf(view.Character)), view.Character.Name);
        }

        [Fact]
        public void SavedSceneryAndMasksAreInTheWorldFromTheStart()
        {
            using var run = Started(Props, staff: false);
            WorldRooms.TryOriginOf(51020, out (float X, float Y) gate);

            Assert.Single(DecorSpawner.Active.Live);
            // The '#' sits in the sixth of the seven mask rows, column 3, and the check finds it
            // blocked at origin +3 on X and +1 on Y.
            Assert.False(WorldGrid.Active.Grid.IsWalkable(gate.X + 3f, gate.Y + 1f));
        }

        [Fact]
        public void StaffOpenTheEditorAndChooseAPieceFromThePalette()
        {
            using var run = Started("", staff: true);
            // Each click is followed by two frames so the editor can react before the next click.
            StandInDevices.Click("E", false);
            run.Frames(2);
            StandInDevices.Click("Create", false);
            run.Frames(2);
            StandInDevices.Click("ruins.arch.temple", false);
            run.Frames(2);

            Assert.Contains("'ruins.arch.temple' chosen. Click the world to place it.", run.Screen);
        }

        [Fact]
        public void DeletingADoorOnTheCellOfBlockingSceneryLeavesTheCellBlocked()
        {
            // A door is placed on the arch's cell (3 5), so both pieces share one blocked cell.
            using var run = Started(Props.Replace("ruins.arch.temple 3 5\n", "ruins.arch.temple 3 5\nplain.door 3 5\n"), staff: true);
            DecorView arch = DecorSpawner.Active.Live.First(piece => piece.ArtKey == "ruins.arch.temple");
            DecorView door = DecorSpawner.Active.Live.First(piece => piece.ArtKey == "plain.door");

            // The delete command is called directly on the local player's editor component instead
            // of through the editor's buttons.
            NetworkClient.localPlayer.GetComponent<WorldEditInput>().CmdDeleteDecor(door.netIdentity);
            run.Frames(2);

            Assert.DoesNotContain(door, DecorSpawner.Active.Live);
            // The arch still blocks its cell, so deleting the door must not clear a cell that
            // other scenery also blocks.
            Assert.False(WorldGrid.Active.Grid.IsWalkable(arch.transform.position.x, arch.transform.position.y));
        }

        [Fact]
        public void AWallPaintedWithNoSceneryIsSaved()
        {
            using var run = Started("", staff: true);
            WorldRooms.TryOriginOf(51020, out (float X, float Y) gate);
            // No props file exists here, so the only change is the painted mask cell; the save
            // reports zero pieces yet still writes one file.
            NetworkClient.localPlayer.GetComponent<WorldEditInput>().CmdPaintMask(gate.X + 3f, gate.Y + 1f, false);
            StandInDevices.Click("E", false);
            run.Frames(2);
            StandInDevices.Click("Save", false);
            run.Frames(2);

            Assert.Contains("Saved: 0 piece(s) across 1 file(s).", run.Screen);
        }

        [Fact]
        public void RevertPutsTheSavedMaskAndTheRoomsWallsBackOnTheGrid()
        {
            using var run = Started(Props, staff: true);
            WorldRooms.TryOriginOf(51020, out (float X, float Y) gate);
            // The saved wall cell is painted over before Revert, so Revert must restore it from
            // the saved mask.
            NetworkClient.localPlayer.GetComponent<WorldEditInput>().CmdPaintMask(gate.X + 3f, gate.Y + 1f, true);
            StandInDevices.Click("E", false);
            run.Frames(2);
            StandInDevices.Click("Revert", false);
            run.Frames(2);

            Assert.False(WorldGrid.Active.Grid.IsWalkable(gate.X + 3f, gate.Y + 1f));
            // Y + 7 is past the seven mask rows, so this checks that the room's own wall is put
            // back as well.
            Assert.False(WorldGrid.Active.Grid.IsWalkable(gate.X + 3f, gate.Y + 7f));
        }

        [Fact]
        public void AFloorJoinedOnlyByStairsIsWalkedUpAndDown()
        {
            // The Trading Post's up stair leads to a loft the placement list sets on a square of its own.
            using var run = new GameRun();
            // The areas are edited inside the run's folder before Start, so the changes apply only
            // to this run.
            string areas = Path.Combine(run.Folder, "Assets", "StreamingAssets", "selrovan", "areas");
            string post = Path.Combine(areas, "crossroads.are");
            // Room 51001 gains an exit to a new room 51006, which has an exit back to 51001.
            File.WriteAllText(post, File.ReadAllText(post).Replace("0 D 0\nD2\n~\n~\n0 -1 51000\nS\n",
                "0 D 0\nD2\n~\n~\n0 -1 51000\nD4\n~\n~\n0 -1 51006\nS\n#51006\nThe Loft~\nA low loft.\n~\n0 D 0\nD5\n~\n~\n0 -1 51001\nS\n"));
            // The placement line puts 51006 at 2 5, apart from the Trading Post, so walking is the
            // only way to reach it.
            File.AppendAllText(Path.Combine(areas, "placement.lst"), "crossroads.are:51006 2 5\n");
            run.Start(GameRun.Host);

            Walk(run, ("d", 3f), ("w", 3f), ("a", 0.5f));
            // The room the player is in after the first walk is recorded as the upper floor; the
            // second walk should bring the player back down to 51001.
            WorldRooms.TryRoomAt(run.Player.X, run.Player.Y, out int upstairs);
            Walk(run, ("w", 1f), ("s", 1.5f));
            WorldRooms.TryRoomAt(run.Player.X, run.Player.Y, out int downstairs);

            Assert.Equal((51006, 51001), (upstairs, downstairs));
            Assert.Contains("You climb the stairs.", run.Screen);
            Assert.Contains("You go down the stairs.", run.Screen);
        }

        /// <summary>Holds each key for its seconds in turn, as the player's hold does, then waits a second.</summary>
        private static void Walk(GameRun run, params (string Key, float Seconds)[] steps)
        {
            foreach ((string key, float seconds) in steps)
            {
                StandInDevices.PressKey(key, seconds);
                // The frame count covers the hold time: for example, with a fixed step of 0.02 s,
                // 3 s gives 150 frames, and the cast drops any remainder.
                run.Frames((int)(seconds / Time.fixedDeltaTime));
            }
            // Fifty more frames let the last move and any room change finish before the caller
            // reads the position.
            run.Frames(50);
        }

        /// <summary>A host with the props file beside the area when given; staff: its account is the implementor, raised to staff.</summary>
        private static GameRun Started(string props, bool staff)
        {
            var run = new GameRun();
            // The config names alice as implementor before Start, since the config is read when
            // the run starts.
            if (staff) File.WriteAllText(Path.Combine(run.Folder, "selrovan-server.cfg"), "implementor = alice\n");
            // An empty string means no props file is written.
            if (props.Length > 0)
                File.WriteAllText(Path.Combine(run.Folder, "Assets", "StreamingAssets", "selrovan", "areas", "crossroads.props"), props);
            run.Start(GameRun.Host);
            // The advance command is typed after Start, through the running game.
            if (staff) run.Type("/advance alice 75");
            return run;
        }
    }
}
