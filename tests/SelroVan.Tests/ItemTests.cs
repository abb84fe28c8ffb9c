/*
 * Most tests call the rule classes directly with hand-built characters. Where a room is needed,
 * area text is parsed with AreaReader, registered in WorldRooms, and the character is placed at
 * the room's centre. The wake and dropped-coin tests instead start a host game and type commands.
 * TopDice pins every roll to its highest value, so the mobile made from an empty template gets a
 * fixed attack.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using SelroVan.Game;
using SelroVan.Rules;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Commands;
using SelroVan.Rules.Items;
using SelroVan.Rules.Progression;
using Xunit;

namespace SelroVan.Tests
{
    /// <summary>Banking through the account's bank, the condition rules, look, score and skill ranges.</summary>
    public class ItemTests
    {
        // One room whose flags carry B, the bank letter.
        private const string BankArea =
            "#AREA\nbank.are~\nBank~\nTests~\n990300 990399\n\n" +
            "#ROOMS\n#990300\nThe counting house~\nCoins everywhere.\n~\n0 B 0\nS\n#0\n\n#$\n";

        [Fact]
        public void DepositAndWithdrawMoveCoinsThroughTheAccountsBank()
        {
            // The area text is parsed under the given file name, then registered so the room has
            // coordinates.
            AreaFile area = AreaReader.Read(BankArea, "bank.are");
            WorldRooms.Register(area);
            Assert.True(WorldRooms.TryCentreOf(990300, out (float, float) centre));
            // Banks is shared between tests; clearing it keeps earlier accounts from changing
            // these balances.
            Banks.Clear();
            // The bank is keyed by Account, and the saver stands at the centre of the bank-flagged
            // room.
            Character saver = new Character { Name = "Saver", Account = "saver", Silver = 250, X = centre.Item1, Y = centre.Item2 };

            // The expected balances fit 100 silver to the gold: 250 silver go in, 2 gold (200
            // silver) come out, and 50 silver stay with no gold.
            List<string> deposited = BankVerbs.Deposit(saver, Banks.For(saver), "250 silver");
            List<string> withdrew = BankVerbs.Withdraw(saver, Banks.For(saver), "2 gold");

            Assert.Equal(new[] { BankVerbs.DepositedSilver, BankVerbs.Exchanged }, deposited);
            Assert.Equal(new[] { BankVerbs.WithdrewGold }, withdrew);
            Assert.Equal(2, saver.Gold);
            Assert.Equal(0, Banks.For(saver).Gold);
            Assert.Equal(50, Banks.For(saver).Silver);
            // Depositing alone is what makes the account known to Banks.
            Assert.True(Banks.Known("saver"));
        }

        [Fact]
        public void SoberingIsToldOnceAndAFixedConditionNeverMoves()
        {
            Character drinker = new Character { Name = "Drinker" };
            // Drunk at 1 lets a single drop of 5 reach sobriety.
            drinker.Conditions[(int)Condition.Drunk] = 1;
            // A condition at -1 is fixed, as the hunger asserts below show.
            drinker.Conditions[(int)Condition.Hunger] = -1;

            // The Sober line is returned on the gain that crosses into sobriety.
            Assert.Equal(new[] { Conditions.Sober }, Conditions.Gain(drinker, Condition.Drunk, -5));
            // Already sober, a further drop returns no message.
            Assert.Empty(Conditions.Gain(drinker, Condition.Drunk, -1));
            // A gain on the fixed hunger returns nothing and leaves it at -1.
            Assert.Empty(Conditions.Gain(drinker, Condition.Hunger, -3));
            Assert.Equal(-1, Conditions.Of(drinker, Condition.Hunger));
            // Only thirst at zero (hunger is fixed at -1) halves regeneration.
            drinker.Conditions[(int)Condition.Thirst] = 0;
            Assert.Equal(2, Conditions.RegenerationDivisor(drinker));
        }
    
        // Two indoor rooms joined east-west.
        private const string LookArea =
            "#AREA\nlook.are~\nLook~\nTests~\n990400 990499\n\n" +
            "#ROOMS\n#990400\nThe reading room~\nShelves of books.\n~\n0 D 0\nD1\n~\n~\n0 0 990401\nS\n" +
            "#990401\nThe annex~\nMore books.\n~\n0 D 0\nD3\n~\n~\n0 0 990400\nS\n#0\n\n#$\n";

        [Fact]
        public void LookShowsTheRoomItsExitsAndWhoIsThere()
        {
            AreaFile area = AreaReader.Read(LookArea, "look.are");
            WorldRooms.Register(area);
            Assert.True(WorldRooms.TryCentreOf(990400, out (float, float) centre));
            // Reader and sleeper stand at the same point, so each is in the other's room.
            Character reader = new Character { Name = "Reader", X = centre.Item1, Y = centre.Item2 };
            Character sleeper = new Character { Name = "Sleeper", X = centre.Item1, Y = centre.Item2, Position = Position.Sleeping };

            // The list the look returns is what the asserts read: the title with its room number
            // first, an exits line, and people last.
            List<string> seen = LookVerb.Look(reader, new[] { reader, sleeper }, true);

            Assert.Equal("The reading room [Room 990400]", seen[0]);
            // The exit data under D1 leads to 990401, and it is listed as east.
            Assert.Contains("[Exits: east]", seen);
            Assert.EndsWith("is sleeping here.", seen[seen.Count - 1]);
            // A sleeping looker gets only the Asleep line, whatever the room holds.
            Assert.Equal(new List<string> { LookVerb.Asleep }, LookVerb.Look(sleeper, new[] { reader, sleeper }, false));
        }

        [Fact]
        public void ScoreSheetRatesArmourAndLeavesAnEmptyHandWithoutProficiency()
        {
            Character fighter = new Character { Name = "Fighter" };
            // Only pierce armour is set. Bash keeps its default and rates 0 percent.
            fighter.SetArmourAt(ArmorCategory.Pierce, -30);

            ScoreSheet sheet = ScoreSheet.For(fighter);

            // Nothing is wielded, so no proficiency is named.
            Assert.Null(sheet.WieldedProficiency);
            ArmourRating pierce = sheet.Armour[(int)ArmorCategory.Pierce];
            Assert.Equal("very well-armored", pierce.Description);
            // An armour value of -30 rates as 65 percent and reads as very well-armored.
            Assert.Equal(65, pierce.Percent);
            Assert.Equal(0, sheet.Armour[(int)ArmorCategory.Bash].Percent);
        }

        [Fact]
        public void SkillRangeTellsEachKindOfSkillItsBand()
        {
            // Find's result is read through Value, so a name missing from the spell table would
            // throw.
            Assert.Equal(SkillRange.Engaged, SkillRangeVerb.BandOf(SelroVan.Rules.Tables.SpellTable.Find("bash").Value));
            Assert.Equal(SkillRange.Close, SkillRangeVerb.BandOf(SelroVan.Rules.Tables.SpellTable.Find("chill touch").Value));
            Assert.Equal(SkillRange.Long, SkillRangeVerb.BandOf(SelroVan.Rules.Tables.SpellTable.Find("acid blast").Value));
            // An unknown skill name gives just the NoSuchSkill line.
            Assert.Equal(new List<string> { SkillRangeVerb.NoSuchSkill },
                SkillRangeVerb.SkillRangeCommand(new Character(), "zzz"));
        }

        [Fact]
        public void WakeReachesOnlyASleeperInTheSameRoom()
        {
            using var run = new GameRun(GameRun.Host);
            // Single requires exactly one Maren among the living, and she is put to sleep before
            // the player comes near.
            CharacterRegistry.Living.Single(mob => mob.MobVnum == 51000).Position = Position.Sleeping;

            // From where the host places the player, Maren is in another room, so the wake is
            // refused.
            run.Type("/wake maren");
            Assert.Contains("They aren't here.", run.Screen);
            Assert.True(WorldRooms.TryCentreOf(51001, out (float X, float Y) shop));
            // The player's view is relocated to the centre of room 51001, Maren's room in the
            // shipped area.
            CommandDispatcher.Relocate(NetworkClient.localPlayer.GetComponent<CharacterView>(), shop.X, shop.Y);
            run.Type("/wake maren");
            Assert.Contains("You wake Maren the trader.", run.Screen);
        }

        [Fact]
        public void DroppedCoinsAreListedByTheirCount()
        {
            using var run = new GameRun(GameRun.Host);
            run.Player.Silver = 25;

            run.Type("/drop 10 silver");
            run.Type("/look");

            // The coins on the ground are listed with their count of 10, five spaces in, and no
            // raw %d placeholder may reach the screen.
            Assert.Contains("     10 silver coins", run.Screen);
            Assert.DoesNotContain("%d", run.Screen);
        }

        /// <summary>Dice that always roll their top.</summary>
        private sealed class TopDice : IRandomSource
        {
            /// <summary>
            /// An inverted range returns its lower bound instead of its top.
            /// </summary>
            public int Range(int fromInclusive, int toInclusive) => toInclusive < fromInclusive ? fromInclusive : toInclusive;
            public int Percent() => 100;
            public int Bits(int bits) => 0;
        }

        [Fact]
        public void AMobWithNoAttackTypeIsGivenABlastThatBashes()
        {
            // The third of MobFactory's hit, punch and blast: attack row 11.
            Character brute = MobFactory.Create(new MobTemplate { ShortDescription = "a brute" }, new TopDice());
            Assert.Equal(DamageClass.Bash, brute.MainHand.DamageType);
        }
    }
}
