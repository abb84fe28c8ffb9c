/*
 * Each test plays one part of the game in a host run, driving the local player as a user would. It
 * selects targets by the client's command, presses keys through StandInDevices, types lines, and
 * drags a window. Kill and the frame loops run frames until the server's outcome shows, and
 * bounded counts keep a failing test from hanging. Opened toggles a window with its key and
 * captures the screen in between, so each call leaves the window closed as it found it.
 */
using System.IO;
using System.Linq;
using Mirror;
using SelroVan.Game;
using SelroVan.Rules;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Items;
using SelroVan.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace SelroVan.Tests
{
    /// <summary>The game's jobs, each played once from the program's own start.</summary>
    public sealed class JobTests
    {
        private static CharacterView Me => NetworkClient.localPlayer.GetComponent<CharacterView>();

        /// <summary>The first living mobile of the vnum, as the area's resets placed it.</summary>
        private static Character First(int vnum) =>
            CharacterRegistry.Living.First(character => character.MobVnum == vnum);

        /// <summary>Moves the player's body to where the mobile stands.</summary>
        private static void StandBy(Character mob)
        {
            // The view's transform is where the mobile's body stands; only x and y are used.
            Vector3 at = CharacterRegistry.ViewFor(mob).transform.position;
            NetworkClient.localPlayer.GetComponent<CharacterMovement>().Teleport(at.x, at.y);
        }

        /// <summary>Selected as a click selects it, the space key attacks the mobile; frames run until it is dead.</summary>
        private static void Kill(GameRun run, Character mob)
        {
            StandBy(mob);
            // The target is chosen by the network identity of the mobile's view, as a click would
            // choose it.
            NetworkClient.localPlayer.GetComponent<PlayerCombatInput>().CmdSelectTarget(CharacterRegistry.ViewFor(mob).netIdentity);
            StandInDevices.PressKey("space", 0f);
            // At most 2000 frames; if the mobile never dies, the loop just ends and the caller's
            // asserts decide.
            for (int i = 0; i < 2000 && !mob.IsDead; i++) run.Frames(1);
            // Three extra frames carry the death messages to the screen.
            run.Frames(3);
        }

        /// <summary>The screen while the key's window is open; the key closes it again.</summary>
        private static string Opened(GameRun run, string key)
        {
            StandInDevices.PressKey(key, 0f);
            run.Frames(3);
            string shown = run.Screen;
            // Pressing the same key again closes the window, and two frames settle it before the
            // next call opens another.
            StandInDevices.PressKey(key, 0f);
            run.Frames(2);
            return shown;
        }

        private static DraggablePanel Window(string name) =>
            Object.FindObjectsByType<DraggablePanel>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .Single(panel => panel.WindowName == name);

        [Fact]
        public void KillingAMobileLeavesItsCorpseAndGivesExperience()
        {
            using var run = new GameRun(GameRun.Host);
            long before = run.Player.Experience;

            Kill(run, First(51001));

            Assert.True(run.Player.Experience > before);
            Assert.Contains("You receive", run.Screen);
            // The dead mobile leaves an NPC corpse among the items on the ground.
            Assert.Contains(Ground.All, lying => lying.Item.Type == ItemType.CorpseNpc);
        }

        [Fact]
        public void GetAllCorpseTakesWhatTheDeadMobileCarried()
        {
            using var run = new GameRun(GameRun.Host);
            Character rabbit = First(51001);
            // The torch is put in the rabbit's pack before it dies so that its corpse holds it.
            rabbit.Inventory.Add(ItemCatalog.Create(51003));
            Kill(run, rabbit);

            run.Type("/get all corpse");

            Assert.Contains(run.Player.Inventory, item => item.Template.Vnum == 51003);
            Assert.Contains("You get a torch from the corpse of a brown rabbit.", run.Screen);
        }

        [Fact]
        public void TheScoreWarAndSkillbookKeysShowTheServersAnswers()
        {
            using var run = new GameRun(GameRun.Host);
            run.Player.Level = 50;
            // The skillbook should then show the 90 percent set here.
            run.Player.Skills.Set("charm person", 90);

            Assert.Contains("Combat strategy: Engage", Opened(run, "b"));
            Assert.Contains("Enemies Vanquished", Opened(run, "n"));
            Assert.Contains("90%", Opened(run, "k"));
        }

        [Fact]
        public void TheStrategyCommandChangesTheStrategyTheClientShows()
        {
            using var run = new GameRun(GameRun.Host);

            run.Type("/strategy assault");

            Assert.Equal(Strategy.Assault, run.Player.Strategy);
            // The client's copy of the strategy has to follow the server's change.
            Assert.Equal(Strategy.Assault, ClientSkillState.Strategy);
            Assert.Contains("Combat strategy: Assault", Opened(run, "b"));
        }

        [Fact]
        public void TheSkyIsToldToThePlayerAndRainFallsOnTheClient()
        {
            using var run = new GameRun(GameRun.Host);

            Weather.Set(Sky.Raining);
            // Sixty frames let the new sky reach the client's view.
            run.Frames(60);

            Assert.Equal(Sky.Raining, Me.KnownSky);
            Assert.True(Me.KnownOutdoors);
            WeatherLayer layer = Object.FindObjectsByType<WeatherLayer>(FindObjectsSortMode.None).Single();
            // At least one raindrop sprite under the weather layer has to be active.
            Assert.Contains(layer.GetComponentsInChildren<SpriteRenderer>(), drop => drop.gameObject.activeInHierarchy);
        }

        [Fact]
        public void ATrapInSightIsToldToStaffAndMarkedOnTheirScreen()
        {
            using var run = new GameRun(GameRun.Host);
            // Above level 70 is staff, who see every trap.
            run.Player.Level = 71;

            // The net trap is set 2 units from the player by a Kael character.
            PlacedTrap net = Traps.Set(new Character { Name = "Setter", Level = 20, Kingdom = Kingdom.Kael, X = run.Player.X + 2f, Y = run.Player.Y }, TrapType.Net);
            run.Frames(60);
            // The trap is removed with no frame run afterward, so the client's list still holds
            // the one trap it was told of.
            Traps.Remove(net);

            Assert.Single(Me.KnownTraps);
            Assert.Contains("net trap -- Kael", run.Screen);
        }

        [Fact]
        public void StaffLoadAMobileBesideThemAndAnObjectIntoTheirPack()
        {
            using var run = GameRun.Staff(GameRun.Host);

            run.Type("/load mob 51002");
            run.Type("/load obj 51003");

            Assert.Contains("You have created a grey wolf!", run.Screen);
            // Two grey wolves: one placed by the resets and the one just loaded.
            Assert.Equal(2, CharacterRegistry.Living.Count(character => character.MobVnum == 51002));
            Assert.Contains(run.Player.Inventory, item => item.Template.Vnum == 51003);
        }

        [Fact]
        public void AMovedWindowIsBackAtSignInAndResetuiPutsItWhereItStarted()
        {
            using var run = new GameRun(GameRun.Host);
            DraggablePanel score = Window("score");
            Vector2 start = score.Corner;
            // The drag goes from (400, 300) to (300, 200), a move of 100 left and 100 down in
            // screen units.
            var pointer = new PointerEventData(EventSystem.current) { position = new Vector2(400f, 300f) };
            score.OnBeginDrag(pointer);
            pointer.position = new Vector2(300f, 200f);
            score.OnDrag(pointer);
            score.OnEndDrag(pointer);
            run.Frames(2);
            Vector2 moved = score.Corner;
            // Stopping and starting again signs in afresh, so the moved corner must come back from
            // what was saved.
            run.Stop();

            run.Start(GameRun.Host);
            run.Frames(2);
            Assert.NotEqual(start, moved);
            Assert.Equal(moved, Window("score").Corner);

            // /resetui returns the window to the corner it had before the drag.
            run.Type("/resetui");
            Assert.Equal(start, Window("score").Corner);
        }
    }
}
