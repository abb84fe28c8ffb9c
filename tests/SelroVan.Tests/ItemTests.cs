using System.Collections.Generic;
using SelroVan.Rules;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Items;
using SelroVan.Rules.Progression;
using Xunit;

namespace SelroVan.Tests
{
    /// <summary>Banking through the account's bank, and the condition rules.</summary>
    public class ItemTests
    {
        // One room whose flags carry B, the bank letter.
        private const string BankArea =
            "#AREA\nbank.are~\nBank~\nTests~\n990300 990399\n\n" +
            "#ROOMS\n#990300\nThe counting house~\nCoins everywhere.\n~\n0 B 0\nS\n#0\n\n#$\n";

        [Fact]
        public void DepositAndWithdrawMoveCoinsThroughTheAccountsBank()
        {
            AreaFile area = AreaReader.Read(BankArea, "bank.are");
            WorldRooms.Describe(area);
            WorldRooms.Add(WorldMap.Build(area, RoomLayout.Build(area), WorldMap.DefaultRoomSize));
            Assert.True(WorldRooms.TryCentreOf(990300, out (float, float) centre));
            Banks.Clear();
            Character saver = new Character { Name = "Saver", Account = "saver", Silver = 250, X = centre.Item1, Y = centre.Item2 };

            List<string> deposited = BankVerbs.Deposit(saver, Banks.For(saver), "250 silver");
            List<string> withdrew = BankVerbs.Withdraw(saver, Banks.For(saver), "2 gold");

            Assert.Equal(new[] { BankVerbs.DepositedSilver, BankVerbs.Exchanged }, deposited);
            Assert.Equal(new[] { BankVerbs.WithdrewGold }, withdrew);
            Assert.Equal(2, saver.Gold);
            Assert.Equal(0, Banks.For(saver).Gold);
            Assert.Equal(50, Banks.For(saver).Silver);
            Assert.True(Banks.Known("saver"));
        }

        [Fact]
        public void SoberingIsToldOnceAndAFixedConditionNeverMoves()
        {
            Character drinker = new Character { Name = "Drinker" };
            drinker.Conditions[(int)Condition.Drunk] = 1;
            drinker.Conditions[(int)Condition.Hunger] = -1;

            Assert.Equal(new[] { Conditions.Sober }, Conditions.Gain(drinker, Condition.Drunk, -5));
            Assert.Empty(Conditions.Gain(drinker, Condition.Drunk, -1));
            Assert.Empty(Conditions.Gain(drinker, Condition.Hunger, -3));
            Assert.Equal(-1, Conditions.Of(drinker, Condition.Hunger));
            // Only thirst at zero (hunger is fixed at -1) halves regeneration.
            drinker.Conditions[(int)Condition.Thirst] = 0;
            Assert.Equal(2, Conditions.RegenerationDivisor(drinker));
        }
    }
}
