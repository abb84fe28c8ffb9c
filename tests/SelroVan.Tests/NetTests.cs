/*
 * The tests start the network manager through GameRun, either as a dedicated server or as a host
 * with a signed-in player. Files written into the run folder before Start change what the server
 * reads. Stop followed by Start checks what the store kept in between. The results are read from
 * the manager's startup error, its store, the local player and the screen.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mirror;
using SelroVan.Game;
using SelroVan.Net;
using SelroVan.Persistence;
using Xunit;

namespace SelroVan.Tests
{
    /// <summary>The network manager, started as the player starts it, as server and as host.</summary>
    public sealed class NetTests
    {
        [Fact]
        public void ServerStartCreatesConfigAndDatabaseAndLoadsTheArea()
        {
            // Started with only the server argument, so no player is signed in.
            using var run = new GameRun("--server");

            // No startup error means the whole start finished.
            Assert.Null(run.Manager.StartupError);
            Assert.True(File.Exists(Path.Combine(run.Folder, "selrovan-server.cfg")));
            Assert.True(File.Exists(Path.Combine(run.Folder, "selrovan.db")));
            Assert.True(SelroVan.Rules.Areas.WorldRooms.TryDescribe(51000, out _));
            // The resets gave the shopkeeper and the animals bodies.
            Assert.Contains(CharacterRegistry.All, view => view.Character != null && view.Character.MobVnum == 51000);
        }

        [Fact]
        public void PostgresProviderEndsTheStartCleanlyWithTheStoresMessage()
        {
            // Built without starting, so the configuration can be written before the server reads
            // it.
            using var run = new GameRun();
            File.WriteAllText(Path.Combine(run.Folder, "selrovan-server.cfg"), "provider = postgres\n");
            run.Start("--server");

            Assert.Contains("Postgres backend is not implemented", run.Manager.StartupError);
            // A failed provider leaves no server running.
            Assert.False(NetworkServer.active);
        }

        [Fact]
        public void HostCreatesTheCharacterOnceSelectsItLaterAndAWrongPasswordIsRefused()
        {
            using var run = new GameRun(GameRun.Host);
            Assert.Equal("Alice", run.Player.Name);
            // A Tier character is recalled to the West Gate, the Tier recall room of the shipped
            // area; a typed line is a command when it starts with the slash.
            run.Type("/look");
            Assert.Contains("The West Gate", run.Screen);
            run.Stop();

            // Signing in again with the same arguments selects the stored Alice instead of
            // creating a second character.
            run.Start(GameRun.Host);
            Assert.Equal("Alice", run.Player.Name);
            Assert.Single(run.Manager.Store.Characters.NamesForAccount("alice"));
            run.Stop();

            // The shared Host arguments are copied so that changing element 5 leaves other tests
            // untouched.
            string[] wrong = GameRun.Host.ToArray();
            wrong[5] = "wrong-password";
            run.Start(wrong);
            // The refused sign-in leaves no local player, and the reason appears on the screen.
            Assert.Null(NetworkClient.localPlayer);
            Assert.Contains("Account name or password is incorrect.", run.Screen);
        }

        [Fact]
        public void QuitSavesTheCharacterOfflineAndReturnsToTheRoster()
        {
            using var run = new GameRun(GameRun.Host);
            run.Player.Silver = 777;

            run.Type("/quit");

            Assert.Null(NetworkClient.localPlayer);
            // Quitting saves the character through the store: the silver set before the quit and
            // an offline flag.
            Assert.True(run.Manager.Store.Characters.TryLoad("Alice", out CharacterRecord saved));
            Assert.Equal(777, saved.Silver);
            Assert.False(saved.Online);
        }

        [Fact]
        public void FeedbackFromTheWindowIsFiledInTheStoreUnderItsKind()
        {
            using var run = new GameRun(GameRun.Host);
            var answers = new List<FeedbackResponse>();
            // Registers a handler that collects each feedback answer sent back to the client.
            NetworkClient.RegisterHandler<FeedbackResponse>(answers.Add);

            // Kind 1 is filed as a typo report.
            NetworkClient.Send(new FeedbackRequest { Kind = 1, Body = "teh gate" });
            run.Frames(2);

            ReportRecord filed = Assert.Single(run.Manager.Store.Reports.Load());
            Assert.Equal("teh gate", filed.Body);
            Assert.Equal("Alice", filed.CharName);
            Assert.Equal((int)SelroVan.Rules.Reports.ReportKind.Typo, filed.Kind);
            // Exactly one answer comes back, carrying the Id of the filed report.
            Assert.Equal(filed.Id, Assert.Single(answers).Id);
        }
    }
}
