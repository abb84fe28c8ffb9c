using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Mirror;
using SelroVan.Game;
using SelroVan.Net;
using SelroVan.Persistence;
using UnityEngine;
using Xunit;

namespace SelroVan.Tests
{
    /// <summary>
    /// The network manager started the way the player's scene starts it, on the engine and network
    /// stand-ins, in a temporary working directory holding a copy of the shipped StreamingAssets.
    /// </summary>
    public sealed class NetTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "selrovan-net-" + Guid.NewGuid().ToString("N"));
        private SelroVanNetworkManager manager;
        private QuietAuthenticator authenticator;
        private readonly List<LoginResponse> logins = new List<LoginResponse>();

        public NetTests()
        {
            CopyFolder(ShippedStreamingAssets(), Path.Combine(folder, "Assets", "StreamingAssets"));
            Application.dataPath = Path.Combine(folder, "Assets");
        }

        public void Dispose()
        {
            EngineLoop.Shutdown();
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        /// <summary>An authenticator that can stay silent, so a client may connect without signing in.</summary>
        private sealed class QuietAuthenticator : AccountAuthenticator
        {
            public bool Silent;

            public override void OnClientAuthenticate()
            {
                if (!Silent) base.OnClientAuthenticate();
            }
        }

        /// <summary>The scene's network manager, player and mob prefabs and world, then the first frame.</summary>
        private void LoadScene()
        {
            EngineLoop.LoadScene(() =>
            {
                var prefabs = new GameObject("Prefabs");
                prefabs.SetActive(false);
                var player = new GameObject("Player");
                player.transform.SetParent(prefabs.transform, false);
                player.AddComponent<NetworkIdentity>();
                player.AddComponent<CharacterView>();
                var mob = new GameObject("Mob");
                mob.transform.SetParent(prefabs.transform, false);
                mob.AddComponent<NetworkIdentity>();
                mob.AddComponent<CharacterView>();

                var world = new GameObject("World");
                world.AddComponent<WorldGrid>();
                world.AddComponent<CombatService>();

                var network = new GameObject("NetworkManager");
                Transport transport = network.AddComponent<Transport>();
                authenticator = network.AddComponent<QuietAuthenticator>();
                manager = network.AddComponent<SelroVanNetworkManager>();
                manager.transport = transport;
                manager.authenticator = authenticator;
                manager.playerPrefab = player;
                manager.spawnPrefabs.Add(mob);
            });
            authenticator.LoginCompleted += logins.Add;
            Frames(1);
        }

        /// <summary>A host whose local client signs in as --autologin would have it.</summary>
        private void StartHost(string account, string password)
        {
            authenticator.ClientAccount = account;
            authenticator.ClientPassword = password;
            manager.StartHost();
            Frames(3);
        }

        private static void Frames(int count)
        {
            for (int i = 0; i < count; i++) EngineLoop.RunFrame();
        }

        [Fact]
        public void ServerStartCreatesConfigAndDatabaseAndLoadsTheArea()
        {
            LoadScene();
            manager.StartServer();
            Frames(2);

            Assert.Null(manager.StartupError);
            Assert.True(File.Exists(Path.Combine(folder, "selrovan-server.cfg")));
            Assert.True(File.Exists(Path.Combine(folder, "selrovan.db")));
            Assert.True(SelroVan.Rules.Areas.WorldRooms.TryDescribe(51000, out _));
            // The resets gave the shopkeeper and the animals bodies.
            Assert.Contains(CharacterRegistry.All, view => view.Character != null && view.Character.MobVnum == 51000);
        }

        [Fact]
        public void PostgresProviderEndsTheStartCleanlyWithTheStoresMessage()
        {
            File.WriteAllText(Path.Combine(folder, "selrovan-server.cfg"), "provider = postgres\n");
            LoadScene();
            manager.StartServer();
            Frames(1);

            Assert.Contains("Postgres backend is not implemented", manager.StartupError);
            Assert.False(NetworkServer.active);
        }

        [Fact]
        public void HostAutologinRegistersTheAccountAndAWrongPasswordIsRefused()
        {
            LoadScene();
            StartHost("alice", "secret1");
            Assert.True(Assert.Single(logins).Success);
            Assert.True(manager.Store.Accounts.TryLoad("alice", out AccountRecord _));
            manager.StopClient();
            manager.StopServer();
            Frames(1);

            logins.Clear();
            StartHost("alice", "wrong-password");
            LoginResponse refused = Assert.Single(logins);
            Assert.False(refused.Success);
            Assert.Equal("Account name or password is incorrect.", refused.Message);
        }

        [Fact]
        public void CreatedAndSelectedCharacterStandsInTheWorldAndLooks()
        {
            LoadScene();
            StartHost("bob", "secret1");
            var created = new List<CharacterCreateResponse>();
            var heard = new List<string>();
            NetworkClient.RegisterHandler<CharacterCreateResponse>(created.Add);
            NetworkClient.RegisterHandler<CharacterListResponse>(_ => { });
            NetworkClient.RegisterHandler<GameMessageEvent>(message => heard.Add(message.Text));

            NetworkClient.Send(new CharacterCreateRequest { Name = "Tessa", Class = "warrior", Race = "tieran human" });
            Frames(2);
            Assert.True(Assert.Single(created).Success, Assert.Single(created).Message);

            NetworkClient.Send(new CharacterSelectRequest { Name = "Tessa" });
            Frames(2);
            Assert.NotNull(NetworkClient.localPlayer);
            CharacterView view = NetworkClient.localPlayer.GetComponent<CharacterView>();
            Assert.Equal("Tessa", view.Character.Name);

            // A Tier character is recalled to the West Gate, the Tier recall room of the shipped
            // area; a typed line is a command when it starts with the slash.
            NetworkClient.Send(new CommandRequest { Line = "/look" });
            Frames(2);
            Assert.Contains(heard, line => line.Contains("The West Gate"));
        }

        [Fact]
        public void ConnectionThatNeverSignedInGetsNoAnswer()
        {
            LoadScene();
            authenticator.Silent = true;
            StartHost("", "");
            var answers = new List<CharacterListResponse>();
            NetworkClient.RegisterHandler<CharacterListResponse>(answers.Add, false);

            NetworkClient.Send(new CharacterListRequest());
            Frames(3);

            Assert.Empty(answers);
        }

        [Fact]
        public void QuitSavesTheCharacterOfflineAndReturnsToTheRoster()
        {
            LoadScene();
            StartHost("carol", "secret1");
            var rosters = new List<CharacterListResponse>();
            NetworkClient.RegisterHandler<CharacterCreateResponse>(_ => { });
            NetworkClient.RegisterHandler<CharacterListResponse>(rosters.Add);
            NetworkClient.RegisterHandler<GameMessageEvent>(_ => { });
            NetworkClient.Send(new CharacterCreateRequest { Name = "Quinn", Class = "warrior", Race = "tieran human" });
            Frames(2);
            NetworkClient.Send(new CharacterSelectRequest { Name = "Quinn" });
            Frames(2);
            NetworkClient.localPlayer.GetComponent<CharacterView>().Character.Silver = 777;
            rosters.Clear();

            NetworkClient.Send(new CommandRequest { Line = "/quit" });
            Frames(2);

            Assert.Null(NetworkClient.localPlayer);
            Assert.Single(rosters);
            Assert.True(manager.Store.Characters.TryLoad("Quinn", out CharacterRecord saved));
            Assert.Equal(777, saved.Silver);
            Assert.False(saved.Online);
        }

        [Fact]
        public void FeedbackFromTheWindowIsFiledInTheStoreUnderItsKind()
        {
            LoadScene();
            StartHost("dana", "secret1");
            var answers = new List<FeedbackResponse>();
            NetworkClient.RegisterHandler<CharacterCreateResponse>(_ => { });
            NetworkClient.RegisterHandler<CharacterListResponse>(_ => { });
            NetworkClient.RegisterHandler<FeedbackResponse>(answers.Add);
            NetworkClient.Send(new CharacterCreateRequest { Name = "Fenna", Class = "warrior", Race = "tieran human" });
            Frames(2);
            NetworkClient.Send(new CharacterSelectRequest { Name = "Fenna" });
            Frames(2);

            NetworkClient.Send(new FeedbackRequest { Kind = 1, Body = "teh gate" });
            Frames(2);

            ReportRecord filed = Assert.Single(manager.Store.Reports.Load());
            Assert.Equal("teh gate", filed.Body);
            Assert.Equal("Fenna", filed.CharName);
            Assert.Equal((int)SelroVan.Rules.Reports.ReportKind.Typo, filed.Kind);
            Assert.Equal(filed.Id, Assert.Single(answers).Id);
        }

        [Fact]
        public void EquippingFromTheInventoryWindowWearsTheItem()
        {
            LoadScene();
            StartHost("erin", "secret1");
            var heard = new List<string>();
            NetworkClient.RegisterHandler<CharacterCreateResponse>(_ => { });
            NetworkClient.RegisterHandler<CharacterListResponse>(_ => { });
            NetworkClient.RegisterHandler<GameMessageEvent>(message => heard.Add(message.Text));
            NetworkClient.Send(new CharacterCreateRequest { Name = "Edda", Class = "warrior", Race = "tieran human" });
            Frames(2);
            NetworkClient.Send(new CharacterSelectRequest { Name = "Edda" });
            Frames(2);
            SelroVan.Rules.Items.Item cap = SelroVan.Rules.Items.ItemCatalog.Create(51001);
            NetworkClient.localPlayer.GetComponent<CharacterView>().Character.Inventory.Add(cap);

            NetworkClient.Send(new InventoryEquipRequest { Handle = cap.InstanceId });
            Frames(2);

            Assert.True(cap.IsWorn);
            Assert.Contains(heard, line => line.Contains("a leather cap"));
        }

        private static string ShippedStreamingAssets([CallerFilePath] string here = "")
        {
            string root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", ".."));
            return Path.Combine(root, "Assets", "StreamingAssets");
        }

        private static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string sub in Directory.GetDirectories(from)) CopyFolder(sub, Path.Combine(to, Path.GetFileName(sub)));
        }
    }
}
