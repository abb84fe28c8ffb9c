/*
 * These tests cast spells in the shipped world through a staff host session built by Staff. Typed
 * commands move the player with /goto, Select picks a mobile through the client's network command
 * as a click would, and Cast types the spell and waits out its wind-up. Assertions then read
 * character state, items on the ground or worn, and screen text. Where a result must not depend on
 * saves, a test swaps CombatService.Active.Random for HighDice after setting up the target.
 */
using System.IO;
using System.Linq;
using Mirror;
using SelroVan.Game;
using SelroVan.Rules;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Items;
using SelroVan.Rules.Ui;
using Xunit;

namespace SelroVan.Tests
{
    /// <summary>Spells cast as a player casts them: typed at a selection, in the shipped world.</summary>
    public sealed class SpellTests
    {
        /// <summary>Dice that always come up high: ranges at their top, and every save failed.</summary>
        private sealed class HighDice : IRandomSource
        {
            /// <summary>
            /// This returns the top of the range, or fromInclusive if the bounds are reversed. For
            /// example, Range(1, 8) gives 8.
            /// </summary>
            public int Range(int fromInclusive, int toInclusive) => toInclusive < fromInclusive ? fromInclusive : toInclusive;
            public int Percent() => 99;
            /// <summary>
            /// This keeps the low count bits of 19. For example, a count of 3 gives 19 &amp; 7 = 3.
            /// </summary>
            public int Bits(int count) => 19 & ((1 << count) - 1);
        }

        /// <summary>
        /// Alice, a druid, signed in as staff, raised to level 50 with every spell she may learn,
        /// her mana full.
        /// </summary>
        private static GameRun Staff()
        {
            GameRun run = GameRun.Staff(GameRun.HostAs("Alice", "druid"));
            run.Type("/advance alice 50");
            run.Type("/set skill alice all 100");
            // Max and current mana are both set to 5000 so a run of casts never runs dry.
            run.Player.Mana = run.Player.MaxMana = 5000;
            return run;
        }

        /// <summary>
        /// First throws if no living mobile has the vnum, which fails the test at once.
        /// </summary>
        private static Character Mobile(int vnum) => CharacterRegistry.Living.First(one => one.MobVnum == vnum);

        /// <summary>The mobile selected, as the player's click selects it.</summary>
        private static void Select(Character mobile)
        {
            // This goes through the local player's PlayerCombatInput command with the mobile's
            // view identity, the same path a click takes.
            NetworkClient.localPlayer.GetComponent<PlayerCombatInput>().CmdSelectTarget(CharacterRegistry.ViewFor(mobile).netIdentity);
        }

        /// <summary>Types the cast and runs frames until its wind-up is over.</summary>
        private static void Cast(GameRun run, string spell)
        {
            run.Type("/cast " + spell);
            // The loop runs at most 300 frames while a cast is in progress, so a cast that never
            // ends cannot hang the test. One more frame then runs before returning.
            for (int i = 0; i < 300 && run.Player.Casting != null; i++) run.Frames(1);
            run.Frames(1);
        }

        [Fact]
        public void AttackSpellsHurtWithinTheirRollAndKill()
        {
            using GameRun run = Staff();
            run.Type("/goto wolf");
            Character wolf = Mobile(51002);
            wolf.Health = wolf.MaxHealth = 5000;
            Select(wolf);

            Cast(run, "magic missile");
            (int low, int high) = SpellDamage.For("magic missile", 50).Value;
            // Damage is measured as the drop from 5000 and must fall between half the low roll and
            // the high roll.
            Assert.InRange(5000 - wolf.Health, low / 2, high);

            // At 1 health, any hit from fireball kills.
            wolf.Health = 1;
            Cast(run, "fireball");
            Assert.True(wolf.IsDead);
            Assert.Contains("is DEAD!!", run.Screen);
        }

        [Fact]
        public void MassHealingHealsAndRefreshesTheGroup()
        {
            using GameRun run = Staff();
            run.Player.Health = 10;
            // Starting this low makes the gains visible: at least 100 health and 50 stamina.
            run.Player.Stamina = 0;

            Cast(run, "mass healing");

            Assert.True(run.Player.Health >= 110);
            Assert.True(run.Player.Stamina >= 50);
        }

        [Fact]
        public void HolyWordBlessesTheCastersSideAndCursesTheOther()
        {
            using GameRun run = Staff();
            run.Type("/goto wolf");
            Character wolf = Mobile(51002);
            wolf.Health = wolf.MaxHealth = 5000;
            wolf.X = run.Player.X;
            wolf.Y = run.Player.Y;
            // The wolf is moved onto the caster and its view transform is updated to match, so it
            // stands within the spell's reach.
            CharacterRegistry.ViewFor(wolf).ApplyPositionToTransform();
            Select(wolf);
            CombatService.Active.Random = new HighDice();

            Cast(run, "holy word");
            run.Type("/affects");

            // Frenzy and bless land on the caster, while curse and damage land on the wolf.
            Assert.Contains("Spell: frenzy", run.Screen);
            Assert.Contains("Spell: bless", run.Screen);
            Assert.True(wolf.IsAffectedBy(AffFlags.Curse));
            Assert.True(wolf.Health < 5000);
        }

        [Fact]
        public void FaerieFogRevealsARaceThatHidesByNature()
        {
            using GameRun run = Staff();
            run.Type("/goto wolf");
            Character wolf = Mobile(51002);
            wolf.RaceAffects |= AffFlags.Invisible | AffFlags.Hide;
            // The cache is recomputed so that IsAffectedBy sees the new race flags before the
            // cast.
            wolf.RecomputeAffectCache();
            CombatService.Active.Random = new HighDice();

            Cast(run, "faerie fog");

            Assert.False(wolf.IsAffectedBy(AffFlags.Invisible | AffFlags.Hide));
        }

        [Fact]
        public void CreationSpellsMakeTheirItems()
        {
            using GameRun run = Staff();

            Cast(run, "create food");
            Cast(run, "create spring");
            Cast(run, "continual light");
            Cast(run, "floating disc");

            // This collects the vnums of the ground items the player can reach.
            int[] lying = Ground.WithinReach(run.Player).Select(ground => ground.Item.Template.Vnum).ToArray();
            Assert.Contains(CreationItems.MushroomVnum, lying);
            Assert.Contains(CreationItems.SpringVnum, lying);
            Assert.Contains(Light.LightBallVnum, lying);
            // The disc is worn at the Float slot rather than left on the ground, with a capacity
            // of 500.
            Assert.Equal(CreationItems.DiscVnum, run.Player.WornAt(WearLocation.Float).Template.Vnum);
            Assert.Equal(500, run.Player.WornAt(WearLocation.Float).Capacity);
        }

        [Fact]
        public void TremorDoesNotReachASelectionInAnotherRoom()
        {
            using GameRun run = Staff();
            run.Type("/goto wolf");
            Character wolf = Mobile(51002);
            Select(wolf);
            int health = wolf.Health;

            // The wolf stays selected after the player leaves its room.
            run.Type("/goto maren");
            Cast(run, "tremor");

            Assert.Contains("You conjure up a mighty TREMOR!", run.Screen);
            // The tremor message still shows, but the wolf's health is unchanged.
            Assert.Equal(health, wolf.Health);
        }
    }
}
