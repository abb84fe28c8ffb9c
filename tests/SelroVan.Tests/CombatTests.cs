/*
 * Tests the combat rules without a running game, calling the round, cast, saving-throw and wand
 * code directly. FixedDice makes every roll repeatable. Monster and Mage build fresh characters
 * for each test, so no state passes between them. The wand test first registers an object read
 * from area text, so that ItemCatalog can create it.
 */
using SelroVan.Rules;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Items;
using Xunit;

namespace SelroVan.Tests
{
    /// <summary>The combat core through its own calls: a round of blows, a cast, a save, a wand.</summary>
    public class CombatTests
    {
        /// <summary>Dice that always come up the same: ranges at their top, a fixed percentage and fixed bits.</summary>
        private sealed class FixedDice : IRandomSource
        {
            private readonly int percent;
            private readonly int bits;

            public FixedDice(int percent, int bits = 19)
            {
                this.percent = percent;
                this.bits = bits;
            }

            /// <summary>
            /// Always the top of the range, or the start when the bounds are reversed: Range(1, 6)
            /// and Range(6, 1) both give 6.
            /// </summary>
            public int Range(int fromInclusive, int toInclusive) => toInclusive < fromInclusive ? fromInclusive : toInclusive;
            public int Percent() => percent;
            /// <summary>
            /// Keeps the low bits of the fixed value: with the default 19 and a count of 3, 19
            /// &amp; 7 gives 3.
            /// </summary>
            public int Bits(int count) => bits & ((1 << count) - 1);
        }

        private static Character Monster(int level, int health) => new Character
        {
            Name = "monster", IsNpc = true, Level = level, Health = health, MaxHealth = health,
            MainHand = new WeaponProfile { DiceNumber = 5, DiceSize = 10, DamageType = DamageClass.Bash, IsNaturalAttack = true },
        };

        private static Character Mage(int mana) => new Character
        {
            Name = "Caster", ClassName = "Mage", Level = 40, Health = 1000, MaxHealth = 1000, Mana = mana, MaxMana = mana,
        };

        [Fact]
        public void AMeleeRoundHurtsTheTargetAndKillsOneWeakEnough()
        {
            Character attacker = Monster(20, 100);
            Character sturdy = Monster(5, 100);
            Character weak = Monster(5, 10);

            // Both rounds use the same attacker and dice, so only the targets' health differs: 100
            // survives the round and 10 does not.
            RoundResult first = MultiHit.ResolveRound(attacker, sturdy, new FixedDice(50));
            RoundResult second = MultiHit.ResolveRound(attacker, weak, new FixedDice(50));

            Assert.True(first.TotalDamage > 0);
            // The round's damage comes straight off the target's Health.
            Assert.Equal(100 - first.TotalDamage, sturdy.Health);
            Assert.False(first.Killed);
            Assert.True(second.Killed);
            Assert.True(weak.IsDead);
        }

        [Fact]
        public void AFighterKnockedDownToRestingStillSwings()
        {
            Character attacker = Monster(20, 100);
            // A resting attacker still deals damage in its round.
            attacker.Position = Position.Resting;
            Character target = Monster(5, 100);

            RoundResult round = MultiHit.ResolveRound(attacker, target, new FixedDice(50));

            Assert.True(round.TotalDamage > 0);
        }

        [Fact]
        public void ASpellCastSpendsManaAndIsRefusedWithoutEnough()
        {
            Character caster = Mage(500);
            caster.Skills.Set("chain lightning", 100);
            Character target = Monster(1, 200);

            // The cost is read before the cast, so the mana spent can be compared with it.
            int cost = SkillUse.ManaCost(caster, "chain lightning");
            // With the two zeros passed here the spell fires at once; the wind-up test passes 2
            // and 10 and the cast only begins.
            SkillResult cast = SkillExecution.Use(caster, "chain lightning", target, null, 0f, 0f, new FixedDice(0));

            Assert.True(cast.Fired);
            Assert.Equal(500 - cost, caster.Mana);
            Assert.True(target.Health < 200);

            // One mana short of the cost: the cast is refused and the mana stays untouched.
            caster.Mana = cost - 1;
            SkillResult refused = SkillExecution.Use(caster, "chain lightning", target, null, 0f, 0f, new FixedDice(0));

            Assert.False(refused.Fired);
            Assert.Equal(SkillRefusal.NotEnoughMana, refused.Refusal);
            Assert.Equal(cost - 1, caster.Mana);
        }

        [Fact]
        public void ASpellWithAWindUpBeginsAndBreaksWhenTheCasterMoves()
        {
            Character caster = Mage(500);
            caster.Skills.Set("chain lightning", 100);
            Character target = Monster(1, 200);

            SkillResult begun = SkillExecution.Use(caster, "chain lightning", target, null, 2f, 10f, new FixedDice(0));
            // Moving 3 units after the cast begins makes the next Tick end it as Moved and clear
            // Casting.
            caster.X += 3f;

            Assert.True(begun.Started);
            Assert.False(begun.Fired);
            Assert.Equal(CastEnding.Moved, Casting.Tick(caster, 2f, 11f));
            Assert.Null(caster.Casting);
        }

        [Fact]
        public void TheSavingThrowDecidesWhetherASpellTakes()
        {
            SkillEffectEntry changeSex = SkillEffects.Find("change sex").Value;
            Character caster = Mage(100);
            Character saver = Monster(10, 50);
            Character failer = Monster(10, 50);

            // A percent of 0 lets the target save and 99 makes it fail, so the same spell is both
            // resisted and taken.
            SkillOutcome saved = changeSex.Effect(new SkillAttempt { User = caster, Target = saver, Level = 10, Random = new FixedDice(0) });
            SkillOutcome taken = changeSex.Effect(new SkillAttempt { User = caster, Target = failer, Level = 10, Random = new FixedDice(99) });

            Assert.False(saved.Succeeded);
            Assert.Empty(saver.Affects);
            Assert.True(taken.Succeeded);
            Assert.Single(failer.Affects);
        }

        // One wand: spell level 20, three charges of three, the spell quoted as area files write it.
        private const string WandArea =
            "#AREA\nwand.are~\nWand~\nTests~\n990500 990599\n\n" +
            "#OBJECTS\n#990500\nwand lightning~\na lightning wand~\nA wand lies here.~\nwood~\n" +
            "wand 0 AO\n20 3 3 'chain lightning' 0\n10 5 100 P\n#0\n\n#$\n";

        [Fact]
        public void AWandReadFromAnAreaFileZapsItsSpell()
        {
            // Registers the parsed area's objects so that vnum 990500 exists for
            // ItemCatalog.Create.
            ObjectImporter.Register(AreaReader.Read(WandArea, "wand.are"));
            Item wand = ItemCatalog.Create(990500);
            Character zapper = Mage(0);
            zapper.Inventory.Add(wand);
            // The wand must be held before it can be zapped; the zapper has no mana, and the zap
            // still casts.
            Assert.Equal(WearError.None, Equipment.Wear(zapper, wand, WearLocation.Hold));
            Character target = Monster(1, 200);

            WandResult zap = WandVerbs.Zap(zapper, "monster", target, null, new[] { zapper, target }, new FixedDice(0));

            Assert.True(zap.Invoked);
            Assert.True(zap.Casts[0].Cast);
            // One zap uses one charge, leaving two.
            Assert.Equal(2, wand.ChargesLeft);
            Assert.True(target.Health < 200);
        }
    }
}
