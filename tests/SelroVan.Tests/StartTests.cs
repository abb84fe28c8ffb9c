/*
 * The server's start-up and shutdown are tried through host runs. Banking and war scores must
 * outlive a stop and restart, a changed account name must be refused, goto must land inside a
 * room, and the start-up must load the catalogued objects and mobiles the spells make. MoveTo
 * relocates the player through the dispatcher and then runs one frame so the move settles before
 * the next command.
 */
using System.IO;
using System.Linq;
using Mirror;
using SelroVan.Game;
using SelroVan.Rules;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Items;
using SelroVan.Rules.War;
using Xunit;

namespace SelroVan.Tests
{
    /// <summary>What the server sets up at its start and saves at its end, tried as the player starts it.</summary>
    public sealed class StartTests
    {
        /// <summary>Moves the local player to the centre of a room, as staff moves do.</summary>
        private static void MoveTo(GameRun run, int room)
        {
            // The room must have a centre, or the test fails here.
            Assert.True(WorldRooms.TryCentreOf(room, out (float X, float Y) centre));
            CommandDispatcher.Relocate(NetworkClient.localPlayer.GetComponent<CharacterView>(), centre.X, centre.Y);
            run.Frames(1);
        }

        [Fact]
        public void AQuitKeepsTheBankAndTheWarLedgerForTheNextStart()
        {
            using var run = new GameRun(GameRun.Host);
            // The deposit below needs the player standing in room 51002.
            MoveTo(run, 51002);
            run.Player.Silver = 250;
            // 100 of the 250 silver are banked and 150 stay with the player.
            run.Type("/deposit 100 silver");
            // One kill of Kael by Tier is recorded, with 10 passed as its value; after the restart
            // Tier shows one kill.
            Warscore.RecordKill(Kingdom.Tier, Kingdom.Kael, 10);
            run.Stop();

            run.Start(GameRun.Host);
            run.Type("/balance");

            // The banked 100 silver show as 1 gold and 0 silver.
            Assert.Contains("Money: 1 gold, 0 silver", run.Screen);
            Assert.Equal(150, run.Player.Silver);
            Assert.Equal(1, Warscore.Of(Kingdom.Tier).Killed);
        }

        [Fact]
        public void ALookAlikeAccountNameIsAlicesAccountAndAsksHerPassword()
        {
            using var run = new GameRun(GameRun.Host);
            run.Stop();

            string[] shouting = GameRun.Host.ToArray();
            // Element 3 becomes the upper-case name, and element 5 a password other than Alice's.
            shouting[3] = "ALICE";
            shouting[5] = "another1";
            run.Start(shouting);

            Assert.Null(NetworkClient.localPlayer);
            Assert.Contains("Account name or password is incorrect.", run.Screen);
        }

        [Fact]
        public void GotoLandsInsideTheRoomWhenTheSpotBesideTheTargetIsNoRoom()
        {
            using var run = GameRun.Staff(GameRun.Host);
            // Single requires exactly one view with Maren's vnum.
            CharacterView maren = CharacterRegistry.All.Single(view => view.Character != null && view.Character.MobVnum == 51000);
            Assert.True(WorldRooms.TryCentreOf(51001, out (float X, float Y) centre));
            // Maren at the east edge of the Trading Post, so a step east of her is no room.
            float x = centre.X;
            while (WorldRooms.TryRoomAt(x + 0.25f, centre.Y, out int inside) && inside == 51001) x += 0.25f;
            // Maren is put half a unit back inside the room, leaving the spot just east of her
            // outside any room.
            CommandDispatcher.Relocate(maren, x - 0.5f, centre.Y);
            run.Frames(1);

            run.Type("/goto maren");

            // Wherever goto put the player must still be inside room 51001.
            Assert.True(WorldRooms.TryRoomAt(run.Player.X, run.Player.Y, out int landed));
            Assert.Equal(51001, landed);
        }

        [Fact]
        public void TheSpellsFindTheFixedObjectsAndCreaturesTheyMake()
        {
            // A staff run whose host signs in as Alice of the mage class.
            using var run = GameRun.Staff(GameRun.HostAs("Alice", "mage"));
            run.Type("/advance alice 50");
            // Every skill at 100 and mana at 1000, so neither cast fails for lack of skill or
            // mana.
            run.Type("/set skill alice all 100");
            run.Player.Mana = run.Player.MaxMana = 1000;

            run.Type("/cast create rose");
            run.Frames(120);
            run.Type("/cast servant");
            // The servant cast gets 600 frames to produce a mobile whose master is the player.
            run.Frames(600);

            Assert.Contains(run.Player.Inventory, item => item.ToString() == "a red rose");
            Assert.Contains(CharacterRegistry.Living, mob => mob.MobVnum == SummonedMobs.ServantVnum && mob.Master == run.Player);
            // The portal template at vnum 25 must be in the catalog after start-up.
            Assert.True(ItemCatalog.TryGet(25, out ItemTemplate portal));
            Assert.Equal(ItemType.Portal, portal.Type);
            Assert.True(ItemCatalog.TryGet(BodyPartItems.BrainsVnum, out _));
        }

        [Fact]
        public void AReportIsStampedUnknownWhenTheBuiltRulesAreNotThere()
        {
            using var run = new GameRun(GameRun.Host);

            run.Type("/typo the sign is spelled wrong");

            // The single report filed carries a Build ending in (unknown).
            Assert.EndsWith("(unknown)", Assert.Single(run.Manager.Store.Reports.Load()).Build);
        }
    }
}
