using System.Collections.Generic;
using SelroVan.Rules;
using SelroVan.Rules.Admin;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Items;
using SelroVan.Rules.Npc;
using Xunit;

namespace SelroVan.Tests
{
    /// <summary>Slips in the rules, each held to the result the callers expect.</summary>
    public class RulesSlipTests
    {
        /// <summary>
        /// One room 990100, two M resets of mobile 990101 each with a limit of 3, and one mob
        /// program 990150.
        /// </summary>
        private const string Area =
            "#AREA\nslips.are~\nSlips~\nTests~\n990100 990199\n\n" +
            "#ROOMS\n#990100\nA bare room~\nNothing here.\n~\n0 0 0\nS\n#0\n\n" +
            "#RESETS\nM 0 990101 3 990100 0\nM 0 990101 3 990100 0\nS\n\n" +
            "#MOBPROGS\n#990150\nsay hello\n~\n#0\n\n#$\n";

        [Fact]
        public void WearingAnItemSucceedsAndIsReportedAsWorn()
        {
            Character wearer = new Character { Name = "Wearer" };
            Item vest = new Item(new ItemTemplate
            {
                Vnum = 990001, Name = "vest", ShortDescription = "a vest",
                Type = ItemType.Armor, WearFlags = WearFlags.Take | WearFlags.Body,
            });
            wearer.Inventory.Add(vest);

            List<string> said = ItemVerbs.Wear(wearer, "vest");

            Assert.True(vest.IsWorn);
            Assert.Equal(new[] { ItemVerbs.WornMessage(vest.WornAt, vest.ToString()) }, said);
        }

        [Fact]
        public void MResetsTopUpToTheWorldLimitCountingMobsAlreadyThere()
        {
            AreaFile area = AreaReader.Read(Area, "slips.are");
            WorldRooms.Register(area);
            MobCatalog.Register(new MobTemplate { Vnum = 990101, Name = "rat", ShortDescription = "a rat" });
            WorldPopulation existing = new WorldPopulation();
            // One rat is already in the world, so the two resets may add both: 1 + 2 = 3, the
            // limit.
            existing.Add(990101, 990100);

            ResetResult result = ResetRunner.RunAll(area, new SystemRandomSource(5), existing: existing);

            Assert.Equal(2, result.Mobiles.Count);
        }

        [Fact]
        public void TheSignBeforeABarIsKept()
        {
            // "-A|B" reads as -1 + 2 = 1: the minus applies to the first flag, not to the whole
            // sum.
            Assert.Equal(-1L + 2L, new AreaTokenizer("-A|B ").ReadFlag());
        }

        [Fact]
        public void AnObjectsKeywordsFindItByName()
        {
            // Name holds the keywords, so "sword" alone must match "sword long".
            ObjectData data = new ObjectData { Vnum = 990201, Name = "sword long", ShortDescription = "a gleaming blade", ItemType = "trash" };
            ItemCatalog.Register(ObjectImporter.Import(data));

            List<string> found = InspectVerbs.FindObjects("sword");

            Assert.Contains(found, line => line.Contains("a gleaming blade"));
        }

        [Fact]
        public void ANewPlayerMayBeAttackedByItsOwnKingdom()
        {
            // Both are in Tier at level 3: sharing a kingdom does not stop the attack.
            Character attacker = new Character { Name = "Attacker", Kingdom = Kingdom.Tier, Level = 3 };
            Character victim = new Character { Name = "Victim", Kingdom = Kingdom.Tier, Level = 3, Health = 20 };

            Assert.True(Hostility.CanAttack(attacker, victim));
        }

        [Fact]
        public void AnAreaWithMobProgsGivesTheLibraryItsPrograms()
        {
            MobProgLibrary.Add(AreaReader.Read(Area, "slips.are"));

            // The source ends with its newline; the "~" terminator is not part of it.
            Assert.Equal("say hello\n", MobProgLibrary.SourceOf(990150));
        }
    }
}
