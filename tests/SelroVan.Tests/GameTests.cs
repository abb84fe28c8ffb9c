/*
 * Each test starts a host game, moves the local player's body beside something the shipped area's
 * resets placed, and then acts through typed slash commands, typed plain text or a held key. It
 * then checks the server-side character, the ground, the trap list or the text on the player's
 * screen. StandBy teleports the body through CharacterMovement. Maren and Lying return the first
 * match, and First throws if the resets placed none. Every run is disposed at the end of its test
 * by its using declaration.
 */
using System.Linq;
using Mirror;
using SelroVan.Game;
using SelroVan.Rules;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Commands;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Items;
using UnityEngine;
using Xunit;

namespace SelroVan.Tests
{
    /// <summary>
    /// The game objects at work in the shipped world, started as the player starts it: what is
    /// typed or walked reaches the server and the answer reaches the player's screen.
    /// </summary>
    public sealed class GameTests
    {
        /// <summary>Moves the player's body to the point.</summary>
        private static void StandBy(float x, float y) =>
            NetworkClient.localPlayer.GetComponent<CharacterMovement>().Teleport(x, y);

        /// <summary>
        /// The position comes from the mobile's view transform, which is where its networked body
        /// stands; z is dropped.
        /// </summary>
        private static void StandBy(Character mob)
        {
            Vector3 at = CharacterRegistry.ViewFor(mob).transform.position;
            StandBy(at.x, at.y);
        }

        /// <summary>Maren, the trader the area's resets put in the trading post.</summary>
        private static Character Maren => CharacterRegistry.Living.First(character => character.MobVnum == 51000);

        /// <summary>What the resets laid on the ground of the vnum.</summary>
        private static GroundItem Lying(int vnum) => Ground.All.First(lying => lying.Item.Template.Vnum == vnum);

        [Fact]
        public void TypedLinesGetAndDropTheTorchLyingInTheMeadow()
        {
            using var run = new GameRun(GameRun.Host);
            GroundItem torch = Lying(51003);
            StandBy(torch.X, torch.Y);

            // The same Item object must pass from the ground into the inventory and back.
            run.Type("/get torch");
            Assert.Contains(torch.Item, run.Player.Inventory);
            run.Type("/drop torch");

            Assert.DoesNotContain(torch.Item, run.Player.Inventory);
            Assert.Contains(Ground.All, lying => lying.Item == torch.Item);
            Assert.Contains("a torch", run.Screen);
        }

        [Fact]
        public void ATeleportCastMovesTheCastersBodyToAnotherRoom()
        {
            using var run = new GameRun(GameRun.Host);
            // A warrior is given teleport at level 25.
            run.Player.Level = 25;
            // Raising both mana and its maximum keeps the cast from being refused for lack of
            // mana, and five tries cannot run it dry.
            run.Player.Mana = run.Player.MaxMana = 1000;
            run.Player.Skills.Set("teleport", 100);
            Transform body = NetworkClient.localPlayer.transform;

            // The room is drawn at random and may be this one; each try is cast again.
            int room = 51020;
            // At most five casts: the loop stops as soon as a cast leaves the body in any room
            // other than 51020.
            for (int i = 0; i < 5 && room == 51020; i++)
            {
                run.Type("/cast teleport");
                // 200 frames let the cast resolve on the server and the moved body reach the
                // client transform that is read next.
                run.Frames(200);
                // The body must land inside some room; each try overwrites room with the one it
                // reached.
                Assert.True(WorldRooms.TryRoomAt(body.position.x, body.position.y, out room));
            }

            Assert.NotEqual(51020, room);
        }

        [Fact]
        public void ATrapOfAnotherKingdomSpringsOnAPlayerWalkingIntoIt()
        {
            using var run = new GameRun(GameRun.Host);
            // The setter is a Kael character built only to set the trap, placed 4 units along +x
            // from the player.
            PlacedTrap trap = Traps.Set(new Character { Name = "Setter", Level = 20, Kingdom = Kingdom.Kael, X = run.Player.X + 4f, Y = run.Player.Y }, TrapType.Trip);

            // The d key is held for 1f, and the asserts pass only if this carries the player
            // across those 4 units onto the trap.
            StandInDevices.PressKey("d", 1f);
            // Waits up to 200 frames for the sprung trap to leave Traps.All, then 3 more so the
            // message reaches the screen.
            for (int i = 0; i < 200 && Traps.All.Contains(trap); i++) run.Frames(1);
            run.Frames(3);

            Assert.DoesNotContain(trap, Traps.All);
            Assert.Contains(TrapTrigger.Fallen, run.Screen);
            Assert.Equal(Position.Resting, run.Player.Position);
        }

        [Fact]
        public void TheTraderListsHerStockSellsForCoinAndBuysWhatSheTrades()
        {
            using var run = new GameRun(GameRun.Host);
            run.Player.Silver = 50;
            Item torch = ItemCatalog.Create(51003);
            run.Player.Inventory.Add(torch);
            // Buying and selling both need the player standing by Maren.
            StandBy(Maren);

            run.Type("/list");
            Assert.Contains("a loaf of bread", run.Screen);
            run.Type("/buy bread");
            Assert.Contains(run.Player.Inventory, item => item.Template.Vnum == 51002);
            Assert.True(run.Player.Silver < 50);
            // The sale is measured from the balance after buying, not from the starting 50.
            long afterBuying = run.Player.Silver;
            run.Type("/sell torch");

            // The very torch created above must now be in Maren's own inventory.
            Assert.Contains(torch, Maren.Inventory);
            Assert.True(run.Player.Silver > afterBuying);
        }

        [Fact]
        public void TrainingBesideATrainerSpendsASessionOnHitPoints()
        {
            using var run = new GameRun(GameRun.Host);
            // The shipped world has no trainer: the trader is made one.
            Maren.ActFlags |= ActFlags.Train;
            StandBy(Maren);
            // Exactly one session, so the second /train meets NoSessions.
            run.Player.Trains = 1;
            int before = run.Player.MaxHealth;

            run.Type("/train hp");
            Assert.Contains(TrainVerb.DurabilityUp, run.Screen);
            Assert.True(run.Player.MaxHealth > before);
            run.Type("/train hp");

            Assert.Contains(TrainVerb.NoSessions, run.Screen);
        }

        [Fact]
        public void EatingUsesUpTheBreadAndTheSquaresFountainQuenchesThirst()
        {
            using var run = new GameRun(GameRun.Host);
            // A fresh array of four zeros puts every condition at 0, so any gain from eating or
            // drinking shows as above 0.
            run.Player.Conditions = new[] { 0, 0, 0, 0 };
            Item bread = ItemCatalog.Create(51002);
            run.Player.Inventory.Add(bread);
            GroundItem fountain = Lying(51004);
            StandBy(fountain.X, fountain.Y);

            run.Type("/eat bread");
            // Drinking names the fountain lying on the ground, not an item carried.
            run.Type("/drink fountain");

            Assert.DoesNotContain(bread, run.Player.Inventory);
            Assert.True(run.Player.Conditions[(int)Condition.Hunger] > 0);
            Assert.True(run.Player.Conditions[(int)Condition.Thirst] > 0);
            Assert.Contains("a stone fountain", run.Screen);
        }

        [Fact]
        public void PlainTextIsSpokenOnTheKingdomsChannelAndAnotherKingdomsIsNotHeard()
        {
            using var run = new GameRun(GameRun.Host);
            // The channels open at level 5.
            run.Player.Level = 5;

            run.Type("hold the gate");
            // Rider exists only for this call and speaks through the dispatcher on the server;
            // being of Kael, his channel must not reach the player.
            CommandDispatcher.Execute(new Character { Name = "Rider", Level = 20, Kingdom = Kingdom.Kael }, "take the gate");
            run.Frames(3);

            // The speaker's prefix is not checked, only that some screen line ends with the spoken
            // text.
            Assert.Contains(run.Screen.Split('\n'), line => line.EndsWith(": hold the gate"));
            Assert.DoesNotContain("take the gate", run.Screen);
        }
    }
}
