using System;
using System.Collections.Generic;
using System.IO;
using Mirror;
using SelroVan.Game;
using SelroVan.Rules;
using SelroVan.Rules.Areas;
using UnityEngine;
using Xunit;

namespace SelroVan.Tests
{
    /// <summary>
    /// Mobile programs fired where their events happen in the running game: in a fight, at a
    /// death, on a mobile's tick, and when a player leaves a room.
    /// </summary>
    public sealed class MobProgTests : IDisposable
    {
        // A sentry, only lending its programs: a kill program that also sets a delay, a hit-point
        // program whose figure any health is below, the delay's own program, and an exit program
        // for the east side.
        private const string Sentry =
            "#AREA\nsentry.are~\nSentry~\nTesters~\n9900 9909\n\n" +
            "#MOBILES\n#9900\nsentry~\nthe sentry~\nThe sentry keeps watch here.\n~\nShe watches.\n~\nhuman~\n" +
            "B 0 0 0\n1 0 2d4+100 1d1+0 1d1+0 punch\n0 0 0 0\n0 0 0 0\nstand stand female 0\n0 0 medium flesh\n" +
            "M kill 9901 100~\nM hpcnt 9902 101~\nM delay 9903 100~\nM exit 9904 1~\n#0\n\n" +
            "#MOBPROGS\n#9901\nmob echo The sentry shouts: to arms, $n!\nmob delay 1\n~\n" +
            "#9902\nmob echo The sentry staggers.\n~\n#9903\nmob echo A horn answers from the walls.\n~\n" +
            "#9904\nmob gecho The sentry calls after $n.\n~\n#0\n\n#$\n";

        /// <summary>
        /// Dice at the bottom of every range, so every blow misses and a fight lasts, and bits that
        /// never let an idle mobile wander off.
        /// </summary>
        private sealed class LowDice : IRandomSource
        {
            public int Range(int fromInclusive, int toInclusive) => fromInclusive;
            public int Percent() => 50;
            public int Bits(int count) => 1;
        }

        private readonly GameRun run = new GameRun();
        private readonly List<string> heard = new List<string>();

        /// <summary>
        /// A staff host with the sentry among the area files, whose every line told is kept;
        /// every percentage roll comes up 1.
        /// </summary>
        public MobProgTests()
        {
            File.WriteAllText(Path.Combine(run.Folder, "selrovan-server.cfg"), "implementor = alice\n");
            string areas = Path.Combine(run.Folder, "Assets", "StreamingAssets", "selrovan", "areas");
            File.WriteAllText(Path.Combine(areas, "sentry.are"), Sentry);
            File.WriteAllText(Path.Combine(areas, "library.lst"), "sentry.are\n");
            MobProgService.Reset();
            MobProgService.Roll = sides => 1;
            run.Start(GameRun.Host);
            NetworkClient.ReplaceHandler<GameMessageEvent>(message => heard.Add(message.Text));
        }

        public void Dispose()
        {
            MobProgService.Roll = null;
            run.Dispose();
        }

        /// <summary>Runs frames until every line was told, or the frames run out.</summary>
        private void FramesUntil(int most, params string[] lines)
        {
            for (int frame = 0; frame < most && !Array.TrueForAll(lines, heard.Contains); frame++) run.Frames(1);
        }

        private void TeleportTo(int room)
        {
            Assert.True(WorldRooms.TryCentreOf(room, out (float X, float Y) centre));
            NetworkClient.localPlayer.GetComponent<CharacterMovement>().Teleport(centre.X, centre.Y);
            run.Frames(2);
        }

        [Fact]
        public void TheShippedWolfSnarlsInAFightAndHowlsAsItDiesAndARabbitThumpsOnItsTick()
        {
            run.Type("/goto rabbit");
            FramesUntil(300, "The brown rabbit thumps the ground with a hind foot.");
            Assert.Contains("The brown rabbit thumps the ground with a hind foot.", heard);

            run.Type("/goto wolf");
            CombatService.Active.Random = new LowDice();
            // The wolf roams, so the attack is pressed again each second, walking up to it.
            for (int second = 0; second < 6 && !heard.Contains("The grey wolf snarls and snaps at Alice."); second++)
            {
                StandInDevices.PressKey("space", 0f);
                FramesUntil(50, "The grey wolf snarls and snaps at Alice.");
            }
            run.Type("/slay wolf");

            Assert.Contains("The grey wolf snarls and snaps at Alice.", heard);
            Assert.Contains("The grey wolf gives one last howl.", heard);
        }

        [Fact]
        public void AttackingTheSentrySetsOffItsKillProgramThenItsHitPointAndDelayPrograms()
        {
            run.Type("/load mob 9900");
            // The sentry stays within reach until its first blow makes it fight back.
            CombatService.Active.Random = new LowDice();
            StandInDevices.PressKey("space", 0f);
            FramesUntil(600, "The sentry shouts: to arms, Alice!", "The sentry staggers.", "A horn answers from the walls.");

            Assert.Contains("The sentry shouts: to arms, Alice!", heard);
            Assert.Contains("The sentry staggers.", heard);
            Assert.Contains("A horn answers from the walls.", heard);
        }

        [Fact]
        public void TheSentrysExitProgramRunsOnlyForThePlayerLeavingByItsSide()
        {
            TeleportTo(51000);
            run.Type("/load mob 9900");

            TeleportTo(51001);
            Assert.DoesNotContain("The sentry calls after Alice.", heard);
            TeleportTo(51000);
            TeleportTo(51016);
            Assert.Contains("The sentry calls after Alice.", heard);
        }
    }
}
