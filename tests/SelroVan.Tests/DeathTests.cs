using System.IO;
using Mirror;
using SelroVan.Game;
using SelroVan.Rules;
using SelroVan.Rules.Groups;
using SelroVan.Rules.Items;
using UnityEngine;
using Xunit;

namespace SelroVan.Tests
{
    /// <summary>Deaths in the running game: the cry the room hears, and a follower that dies.</summary>
    public sealed class DeathTests
    {
        /// <summary>Dice that come up the same: ranges at their top, a high percentage, fixed bits.</summary>
        private sealed class FixedDice : IRandomSource
        {
            public int Range(int fromInclusive, int toInclusive) => toInclusive < fromInclusive ? fromInclusive : toInclusive;
            public int Percent() => 99;
            public int Bits(int count) => 3 & ((1 << count) - 1);
        }

        /// <summary>A host whose account is the implementor's, so its character has the staff commands.</summary>
        private static GameRun Staff(string character, string className)
        {
            GameRun run = GameRun.Staff(GameRun.HostAs(character, className));
            CombatService.Active.Random = new FixedDice();
            return run;
        }

        [Fact]
        public void AKillSoundsTheDeathCryAndLeavesTheBodyPartItNames()
        {
            using GameRun run = Staff("Alice", "warrior");

            run.Type("/goto wolf");
            run.Type("/slay wolf");

            Assert.Contains("A grey wolf's severed head plops on the ground.", run.Screen);
            // The part lies on the ground where the wolf fell, which may be out of Alice's reach.
            Assert.Contains(Ground.All, lying => lying.Item.Template.Vnum == 12);
        }

        [Fact]
        public void ACharmedFollowerThatDiesLeavesTheGroupAndItsFrame()
        {
            using GameRun run = Staff("Mira", "mage");
            run.Type("/advance mira 40");
            run.Type("/set skill mira all 100");
            run.Type("/goto rabbit");
            // Attacking selects the rabbit, and stepping back ends the fight before a blow.
            StandInDevices.PressKey("space", 0f);
            run.Frames(1);
            StandInDevices.PressKey("q", 0f);
            run.Frames(1);
            run.Type("/cast charm person");
            run.Frames(150);
            Assert.Contains("a brown rabbit", StandInDevices.VisibleTexts());

            run.Type("/slay rabbit");
            run.Frames(5);

            Assert.Empty(GroupRoster.Others(run.Player, run.Player.Group));
            Assert.DoesNotContain("a brown rabbit", StandInDevices.VisibleTexts());
        }
    }
}
