/*
 * These tests each pin one rule case. Each builds minimal data in memory (area text read by
 * AreaReader, templates registered in the catalogs, characters built directly), calls one rules
 * entry point and asserts on what it returns. Several tests register into static registries such
 * as WorldRooms, ItemCatalog, MobCatalog, MobProgLibrary and Ground, so each test uses its own
 * 990xxx vnums, and some tests clear the registry they read first. The shared Area text feeds both
 * the mob reset test and the mob program test.
 */
using System.Collections.Generic;
using SelroVan.Rules;
using SelroVan.Rules.Admin;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Commands;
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
        /// One room 990100, two M resets for mob 990101 into that room, each carrying 3, and one
        /// mob program 990150 whose body is "say hello".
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
            // Take plus Body gives Wear a slot to place the vest in.
            Item vest = new Item(new ItemTemplate
            {
                Vnum = 990001, Name = "vest", ShortDescription = "a vest",
                Type = ItemType.Armor, WearFlags = WearFlags.Take | WearFlags.Body,
            });
            wearer.Inventory.Add(vest);

            List<string> said = ItemVerbs.Wear(wearer, "vest");

            Assert.True(vest.IsWorn);
            // The expected line is built from wherever the vest actually landed, so the test does
            // not fix the slot's wording.
            Assert.Equal(new[] { ItemVerbs.WornMessage(vest.WornAt, vest.ToString()) }, said);
        }

        [Fact]
        public void MResetsTopUpToTheWorldLimitCountingMobsAlreadyThere()
        {
            AreaFile area = AreaReader.Read(Area, "slips.are");
            // Rooms and the mob template must be registered before the resets run, or the M lines
            // have nothing to load.
            WorldRooms.Register(area);
            MobCatalog.Register(new MobTemplate { Vnum = 990101, Name = "rat", ShortDescription = "a rat" });
            WorldPopulation existing = new WorldPopulation();
            // One rat already stands in the room. With 3 as the limit, the two resets add two
            // more, bringing the count to 3.
            existing.Add(990101, 990100);

            ResetResult result = ResetRunner.RunAll(area, new SystemRandomSource(5), existing: existing);

            Assert.Equal(2, result.Mobiles.Count);
        }

        [Fact]
        public void APAfterASkippedOFindsNoEarlierContainer()
        {
            // Each room gets a chest from an O reset, and the P reset that puts coin 990311 into a
            // chest follows the O for the yard room 990301.
            AreaFile area = AreaReader.Read("#AREA\nbins.are~\nBins~\nTests~\n990300 990399\n\n"
                + "#ROOMS\n#990300\nA store~\nShelves.\n~\n0 0 0\nS\n#990301\nA yard~\nMud.\n~\n0 0 0\nS\n#0\n\n"
                + "#RESETS\nO 0 990310 1 990300\nO 0 990310 1 990301\nP 0 990311 1 0 1\nS\n\n#$\n", "bins.are");
            WorldRooms.Register(area);
            ItemCatalog.Register(new ItemTemplate { Vnum = 990310, Name = "chest", ShortDescription = "a chest", Type = ItemType.Container, Capacity = 50 });
            ItemCatalog.Register(new ItemTemplate { Vnum = 990311, Name = "coin", ShortDescription = "a coin", Type = ItemType.Trash });

            // Only room 990300 runs, so the yard's O is skipped, and the P must not fall back to
            // the store's chest.
            ResetResult result = ResetRunner.RunAll(area, new SystemRandomSource(5), onlyRooms: new HashSet<int> { 990300 });

            // Exactly one chest loads, and it must stay empty.
            Assert.Empty(Assert.Single(result.Objects).Item.Contents);
        }

        [Fact]
        public void ARoomOfAMapBuiltLargerIsFoundAcrossItsWholeSquare()
        {
            AreaFile area = AreaReader.Read("#AREA\nwide.are~\nWide~\nTests~\n990400 990499\n\n"
                + "#ROOMS\n#990400\nA hall~\nWide.\n~\n0 0 0\nS\n#0\n\n#$\n", "wide.are");
            // Rooms from earlier tests are cleared so that only this map can answer the lookup.
            WorldRooms.Clear();
            WorldRooms.Add(WorldMap.Build(area, RoomLayout.Build(area), 20));

            // The point (18, 10) lies toward the far side of the square that 20 gives the single
            // room, so the lookup must cover the whole enlarged square.
            Assert.True(WorldRooms.TryRoomAt(18f, 10f, out int vnum));
            Assert.Equal(990400, vnum);
        }

        [Fact]
        public void ADescriptionOfTildesAloneIsShownNotSet()
        {
            Character writer = new Character { Name = "Writer", Description = "Tall." };

            // Input made only of tildes leaves the description as it was and returns the heading
            // line followed by the current text.
            Assert.Equal(new[] { DescriptionVerb.YourDescriptionIs, "Tall." }, DescriptionVerb.Describe(writer, "~~~"));
        }

        [Fact]
        public void ACarriedCorpseSpillsWhatItsOverladenCarrierCannotTakeAtTheirFeet()
        {
            // Ground is emptied so that Single sees only what this tick spills.
            Ground.Clear();
            Character carrier = new Character { Name = "Carrier", X = 3f, Y = 4f };
            // The 100000-weight anvil overloads the carrier, so the ring cannot move into their
            // inventory.
            carrier.Inventory.Add(new Item(new ItemTemplate { Vnum = 990501, Name = "anvil", ShortDescription = "an anvil", Type = ItemType.Trash, Weight = 100000 }));
            // With Timer 1, this tick ends the corpse.
            Item corpse = new Item(new ItemTemplate { Vnum = 990502, Name = "corpse", ShortDescription = "a corpse", Type = ItemType.CorpsePc }) { Timer = 1 };
            Item ring = new Item(new ItemTemplate { Vnum = 990503, Name = "ring", ShortDescription = "a ring", Type = ItemType.Trash });
            carrier.Inventory.Add(corpse);
            Containers.PutIn(ring, corpse);

            Decay.Tick(new[] { carrier });

            GroundItem spilled = Assert.Single(Ground.All);
            Assert.Same(ring, spilled.Item);
            // The ring lies at the carrier's own coordinates.
            Assert.Equal((3f, 4f), (spilled.X, spilled.Y));
        }

        [Fact]
        public void TheSignBeforeABarIsKept()
        {
            // The minus applies only to A, so -1 plus B's 2 gives 1.
            Assert.Equal(-1L + 2L, new AreaTokenizer("-A|B ").ReadFlag());
        }

        [Fact]
        public void AnObjectsKeywordsFindItByName()
        {
            // Name holds two keywords, and a search on the first one must match.
            ObjectData data = new ObjectData { Vnum = 990201, Name = "sword long", ShortDescription = "a gleaming blade", ItemType = "trash" };
            ItemCatalog.Register(ObjectImporter.Import(data));

            List<string> found = InspectVerbs.FindObjects("sword");

            Assert.Contains(found, line => line.Contains("a gleaming blade"));
        }

        [Fact]
        public void ANewPlayerMayBeAttackedByItsOwnKingdom()
        {
            // Both characters share a kingdom and level 3, yet the attack is allowed.
            Character attacker = new Character { Name = "Attacker", Kingdom = Kingdom.Tier, Level = 3 };
            Character victim = new Character { Name = "Victim", Kingdom = Kingdom.Tier, Level = 3, Health = 20 };

            Assert.True(Hostility.CanAttack(attacker, victim));
        }

        [Fact]
        public void AnAreaWithMobProgsGivesTheLibraryItsPrograms()
        {
            MobProgLibrary.Add(AreaReader.Read(Area, "slips.are"));

            // The source keeps its trailing newline, and the closing tilde is not part of it.
            Assert.Equal("say hello\n", MobProgLibrary.SourceOf(990150));
        }
    }
}
