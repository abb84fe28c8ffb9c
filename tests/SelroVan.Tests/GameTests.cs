using System;
using System.Collections.Generic;
using System.IO;
using Mirror;
using SelroVan.Game;
using SelroVan.Rules;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Commands;
using SelroVan.Rules.Items;
using SelroVan.Rules.Npc;
using UnityEngine;
using Xunit;

namespace SelroVan.Tests
{
    /// <summary>
    /// The game objects through their own code on the stand-ins: a host runs, the character's
    /// body is its connection's player, and what reaches that connection is read on the client.
    /// </summary>
    public sealed class GameTests : IDisposable
    {
        // Two rooms joined east-west; a guard who greets whoever walks in, a keeper who sells
        // weapons and food and trains, a sword, bread and a fountain.
        private const string Area =
            "#AREA\ngame.are~\nGame Hall~\nTesters~\n9300 9399\n\n" +
            "#MOBILES\n" +
            "#9300\nguard~\na guard~\nA guard stands here.\n~\nHe looks tough.\n~\nhuman~\n" +
            "A 0 0 0\n5 0 2d8+10 1d1+0 1d4+0 punch\n0 0 0 0\n0 0 0 0\nstand stand male 0\n0 0 medium flesh\n" +
            "M greet 9350 100~\nM grall 9350 100~\n" +
            "#9301\nkeeper~\nthe keeper~\nThe keeper waits here.\n~\nShe sells and trains.\n~\nhuman~\n" +
            "AJ 0 0 0\n5 0 2d8+10 1d1+0 1d4+0 punch\n0 0 0 0\n0 0 0 0\nstand stand female 800\n0 0 medium flesh\n" +
            "#0\n\n" +
            "#OBJECTS\n" +
            "#9300\nsword~\na test sword~\nA test sword lies here.~\nsteel~\nweapon 0 AN\nsword 2 5 slash 0\n1 5 100 P\n" +
            "#9301\nbread~\na loaf of bread~\nA loaf of bread sits here.~\nbread~\nfood 0 A\n6 6 0 0 0\n0 5 8 P\n" +
            "#9302\nfountain~\na stone fountain~\nA stone fountain splashes here.~\nstone~\nfountain 0 0\n1000 1000 water 0 0\n0 1000 0 P\n" +
            "#0\n\n" +
            "#ROOMS\n" +
            "#9300\nWest Hall~\nA plain hall.\n~\n0 0 0\nD1\n~\n~\n0 0 9301\nS\n" +
            "#9301\nEast Hall~\nAnother hall.\n~\n0 0 1\nD3\n~\n~\n0 0 9300\nS\n" +
            "#0\n\n" +
            "#SHOPS\n9301 5 19 0 0 0 120 80 0 23\n0\n\n" +
            "#MOBPROGS\n#9350\nmob echo Welcome, traveller.\n~\n#0\n\n#$\n";

        /// <summary>Dice that always come up the same.</summary>
        private sealed class FixedDice : IRandomSource
        {
            public int Range(int fromInclusive, int toInclusive) => toInclusive < fromInclusive ? fromInclusive : toInclusive;
            public int Percent() => 50;
            public int Bits(int count) => 19 & ((1 << count) - 1);
        }

        private readonly string folder = Path.Combine(Path.GetTempPath(), "selrovan-game-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> heard = new List<string>();
        private readonly NetworkManager manager;
        private readonly NetworkConnectionToClient connection;

        public GameTests()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "game.are"), Area);
            Ground.Clear();
            WorldRooms.Clear();
            AreaLoader.LoadAll(folder);

            NetworkManager made = null;
            EngineLoop.LoadScene(() => made = new GameObject("network").AddComponent<NetworkManager>());
            manager = made;
            manager.StartHost();
            EngineLoop.RunFrame();
            foreach (NetworkConnectionToClient each in NetworkServer.connections.Values) connection = each;
            NetworkClient.ReplaceHandler<GameMessageEvent>(message => heard.Add(message.Text), false);
        }

        public void Dispose()
        {
            manager.StopClient();
            manager.StopServer();
            UnityEngine.Object.Destroy(manager.gameObject);
            EngineLoop.RunFrame();
            CharacterRegistry.Clear();
            Directory.Delete(folder, true);
        }

        /// <summary>A body for a character at the centre of a room, the host's player when it has a connection.</summary>
        private CharacterView Body(Character character, int room, bool player)
        {
            Assert.True(WorldRooms.TryCentreOf(room, out (float X, float Y) centre));
            character.X = centre.X;
            character.Y = centre.Y;
            GameObject body = new GameObject(character.Name);
            body.AddComponent<NetworkIdentity>();
            CharacterView view = body.AddComponent<CharacterView>();
            if (player)
            {
                body.AddComponent<CharacterMovement>();
                NetworkServer.AddPlayerForConnection(connection, body);
            }
            else
            {
                NetworkServer.Spawn(body);
            }
            view.Bind(character);
            view.ApplyPositionToTransform();
            return view;
        }

        private static Character Hero() => new Character
        {
            Name = "Hero", Level = 20, Health = 300, MaxHealth = 300, Kingdom = Kingdom.Tier,
        };

        private static Character Guard(int vnum = 9300)
        {
            Assert.True(MobCatalog.TryGet(vnum, out MobTemplate template));
            return MobFactory.Create(template, new FixedDice());
        }

        private List<string> Typed(Character actor, string line)
        {
            heard.Clear();
            CommandDispatcher.Execute(actor, line);
            EngineLoop.RunFrame();
            return new List<string>(heard);
        }

        [Fact]
        public void TypedLinesGetListAndDropAnItemAndAnswerOnTheCharactersConnection()
        {
            Character hero = Hero();
            Body(hero, 9300, player: true);
            Item sword = ItemCatalog.Create(9300);
            Ground.Put(sword, hero.X, hero.Y);

            Assert.Contains(Typed(hero, "/get sword"), line => line.Contains("a test sword"));
            Assert.Contains(sword, hero.Inventory);
            Assert.Contains(Typed(hero, "/inventory"), line => line.Contains("a test sword"));
            Assert.Contains(Typed(hero, "/drop sword"), line => line.Contains("a test sword"));
            Assert.DoesNotContain(sword, hero.Inventory);
            Assert.Contains(Typed(hero, "/look"), line => line.Contains("West Hall"));
        }

        [Fact]
        public void ACombatRoundBetweenAPlayerAndAMobHurtsTheMobAndIsNarrated()
        {
            CombatService combat = new GameObject("combat").AddComponent<CombatService>();
            combat.RoundSeconds = 0.05f;
            combat.Random = new FixedDice();
            Character hero = Hero();
            CharacterView heroView = Body(hero, 9300, player: true);
            Character guard = Guard();
            CharacterView guardView = Body(guard, 9300, player: false);
            int before = guard.Health;

            Assert.True(combat.TryEngage(heroView, guardView));
            heard.Clear();
            for (int frame = 0; frame < 20 && guard.Health == before; frame++) EngineLoop.RunFrame();
            EngineLoop.RunFrame();

            Assert.True(guard.Health < before);
            Assert.NotEmpty(heard);
            UnityEngine.Object.Destroy(combat.gameObject);
        }

        [Fact]
        public void AMobileGreetsAPlayerWhoWalksIntoItsRoom()
        {
            MobGreeter greeter = new GameObject("greeter").AddComponent<MobGreeter>();
            MobProgService.Reset();
            MobProgService.Roll = sides => 1;
            Character guard = Guard();
            Body(guard, 9301, player: false);
            Character hero = Hero();
            CharacterView heroView = Body(hero, 9300, player: true);
            CharacterMovement legs = heroView.GetComponent<CharacterMovement>();

            legs.Teleport(hero.X, hero.Y);
            heard.Clear();
            legs.Teleport(guard.X + 1f, guard.Y);
            EngineLoop.RunFrame();

            Assert.Contains("Welcome, traveller.", heard);
            MobProgService.Roll = null;
            UnityEngine.Object.Destroy(greeter.gameObject);
        }

        [Fact]
        public void ATeleportCastMovesTheCastersBodyToAnotherRoom()
        {
            CombatService combat = new GameObject("combat").AddComponent<CombatService>();
            combat.Random = new FixedDice();
            Character hero = Hero();
            CharacterView heroView = Body(hero, 9300, player: true);

            combat.ForceSkill(heroView, "teleport", hero, "self");

            Assert.True(WorldRooms.TryRoomAt(heroView.transform.position.x, heroView.transform.position.y, out int room));
            Assert.Equal(9301, room);
            UnityEngine.Object.Destroy(combat.gameObject);
        }

        [Fact]
        public void ATrapSetInARoomSpringsOnAPlayerOfAnotherKingdomWalkingIn()
        {
            GameObject world = new GameObject("world");
            WorldGrid grid = world.AddComponent<WorldGrid>();
            grid.Origin = new Vector2(0f, -10020f);
            grid.Rebuild();
            world.AddComponent<CombatService>().Random = new FixedDice();
            Traps.Clear();
            Character hero = Hero();
            CharacterView heroView = Body(hero, 9300, player: true);
            Assert.True(WorldRooms.TryCentreOf(9301, out (float X, float Y) east));
            Traps.Set(new Character { Name = "Setter", Level = 20, Kingdom = Kingdom.Kael, X = east.X, Y = east.Y }, TrapType.Trip);
            GameObject mark = new GameObject("mark");
            mark.transform.position = new Vector3(east.X, east.Y, 0f);

            heard.Clear();
            heroView.GetComponent<CharacterMovement>().Approach(mark.transform, 0.5f, null);
            for (int frame = 0; frame < 3000 && Traps.All.Count > 0; frame++) EngineLoop.RunFrame();
            EngineLoop.RunFrame();

            Assert.Empty(Traps.All);
            Assert.Contains(TrapTrigger.Fallen, heard);
            Assert.Equal(Position.Resting, hero.Position);
            UnityEngine.Object.Destroy(world);
            UnityEngine.Object.Destroy(mark);
        }
        [Fact]
        public void AShopkeeperListsHerStockSellsForCoinAndBuysWhatSheTrades()
        {
            Character hero = Hero();
            hero.Silver = 50;
            Body(hero, 9300, player: true);
            Character keeper = Guard(9301);
            keeper.Inventory.Add(ItemCatalog.Create(9301));
            Body(keeper, 9300, player: false);

            Assert.Contains(Typed(hero, "/list"), line => line.EndsWith("a loaf of bread"));
            Assert.Contains("You buy a loaf of bread for 9 silver.", Typed(hero, "/buy bread"));
            Assert.Equal(41, hero.Silver);
            Assert.Contains(hero.Inventory, item => item.Template.Vnum == 9301);
            Assert.Empty(keeper.Inventory);

            Item sword = ItemCatalog.Create(9300);
            hero.Inventory.Add(sword);
            Assert.Contains("You sell a test sword for 80 silver.", Typed(hero, "/sell sword"));
            Assert.Equal(121, hero.Silver);
            Assert.Contains(sword, keeper.Inventory);
        }

        [Fact]
        public void TrainingBesideATrainerSpendsASessionOnHitPoints()
        {
            Character hero = Hero();
            hero.Trains = 1;
            Body(hero, 9300, player: true);
            Body(Guard(9301), 9300, player: false);

            Assert.Contains(TrainVerb.DurabilityUp, Typed(hero, "/train hp"));
            Assert.Equal(310, hero.MaxHealth);
            Assert.Contains(TrainVerb.NoSessions, Typed(hero, "/train hp"));
        }

        [Fact]
        public void EatingUsesUpTheFoodAndAFountainQuenchesThirst()
        {
            Character hero = Hero();
            hero.Conditions = new[] { 0, 0, 0, 0 };
            Body(hero, 9300, player: true);
            Item bread = ItemCatalog.Create(9301);
            hero.Inventory.Add(bread);
            Ground.Put(ItemCatalog.Create(9302), hero.X, hero.Y);

            Assert.Contains(Typed(hero, "/eat bread"), line => line.Contains("a loaf of bread"));
            Assert.DoesNotContain(bread, hero.Inventory);
            Assert.True(hero.Conditions[(int)Condition.Hunger] > 0);
            Assert.Contains(Typed(hero, "/drink fountain"), line => line.Contains("a stone fountain"));
            Assert.True(hero.Conditions[(int)Condition.Thirst] > 0);
        }

        [Fact]
        public void PlainTextIsSpokenOnTheKingdomsChannelToAPlayerOfThatKingdomOnly()
        {
            Character hero = Hero();
            Body(hero, 9300, player: true);
            Character friend = new Character { Name = "Friend", Level = 20, Kingdom = Kingdom.Tier };
            Body(friend, 9301, player: false);

            Assert.Contains(Typed(friend, "hold the gate"), line => line.EndsWith(": hold the gate"));
            hero.Kingdom = Kingdom.Kael;
            Assert.DoesNotContain(Typed(friend, "hold the gate"), line => line.EndsWith(": hold the gate"));
        }
    }
}
