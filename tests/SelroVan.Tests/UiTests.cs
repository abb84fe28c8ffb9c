using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Mirror;
using SelroVan.Game;
using SelroVan.Net;
using SelroVan.Persistence;
using SelroVan.Rules.Items;
using SelroVan.Rules.Ui;
using SelroVan.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace SelroVan.Tests
{
    /// <summary>The client's windows on the engine and network stand-ins, against a host in this process.</summary>
    public class UiTests : IDisposable
    {
        private readonly List<GameObject> made = new List<GameObject>();
        private readonly NetworkManager host;
        private readonly RectTransform canvas;

        public UiTests()
        {
            GameObject hostObject = Make("Host");
            host = hostObject.AddComponent<NetworkManager>();
            GameObject canvasObject = Make("Canvas");
            canvasObject.AddComponent<Canvas>();
            canvas = (RectTransform)canvasObject.transform;
        }

        public void Dispose()
        {
            host.StopClient();
            host.StopServer();
            foreach (GameObject gameObject in made) UnityEngine.Object.Destroy(gameObject);
            EngineLoop.RunFrame();
        }

        private GameObject Make(string name)
        {
            GameObject gameObject = new GameObject(name, typeof(RectTransform));
            made.Add(gameObject);
            return gameObject;
        }

        private static void Frames(int count)
        {
            for (int i = 0; i < count; i++) EngineLoop.RunFrame();
        }

        private static NetworkConnectionToClient Client() => NetworkServer.connections.Values.First();

        private static bool Shows(Component root, string text) =>
            root.GetComponentsInChildren<TextMeshProUGUI>(true).Any(shown => shown.text.Contains(text));

        [Fact]
        public void InventoryWindowListsTheResponseAndEquipsOnRightClick()
        {
            host.StartHost();
            int equipped = 0;
            NetworkServer.RegisterHandler<InventoryEquipRequest>((conn, request) => equipped = request.Handle, false);
            InventoryWindow window = InventoryWindow.Build(canvas, null);
            Frames(1);

            Client().Send(new InventoryResponse
            {
                Items = new[] { new InventoryItemRow { Handle = 7, Display = "a rusty dagger", CanEquip = true } },
                Count = 1,
                MaxCount = 20
            });
            Frames(1);
            Assert.True(Shows(window, "a rusty dagger"));

            InventoryRowView row = window.GetComponentsInChildren<InventoryRowView>(true).Single(view => view.Handle == 7);
            row.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right });
            Frames(1);
            Assert.Equal(7, equipped);
        }

        [Fact]
        public void ConsoleSendsATypedLineAndShowsTheAnswer()
        {
            host.StartHost();
            string heard = null;
            NetworkServer.RegisterHandler<CommandRequest>((conn, request) =>
            {
                heard = request.Line;
                conn.Send(new GameMessageEvent { Text = "A quiet room.\nExits: north." });
            }, false);
            ConsoleWindow console = ConsoleWindow.Build(canvas, null);
            Frames(1);

            TMP_InputField line = console.GetComponentInChildren<TMP_InputField>(true);
            line.text = "  look ";
            line.onSubmit.Invoke(line.text);
            Frames(2);

            Assert.Equal("look", heard);
            Assert.True(Shows(console, "Exits: north."));
            Assert.Equal("", line.text);
        }

        [Fact]
        public void ConsoleStaysReadableWithARefusalOnceTheConnectionIsGone()
        {
            ConsoleWindow console = ConsoleWindow.Build(canvas, null);
            console.Print("Account name or password is incorrect.");
            Frames(1);

            Assert.Contains(console.GetComponentsInChildren<TextMeshProUGUI>(false), shown => shown.text.Contains("incorrect"));
        }

        [Fact]
        public void SessionFlowCreatesTheMissingCharacterOnceAndSelectsIt()
        {
            // The manager writes its configuration beside the data folder: a fresh one, here.
            string folder = Path.Combine(Path.GetTempPath(), "selrovan-flow-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Application.dataPath = Path.Combine(folder, "Assets");
            // The host's authenticator is the one the game's manager names, as in the scene.
            AccountAuthenticator authenticator = host.gameObject.AddComponent<AccountAuthenticator>();
            host.authenticator = authenticator;
            SelroVanNetworkManager manager = Make("Manager").AddComponent<SelroVanNetworkManager>();
            manager.enabled = false;
            manager.authenticator = authenticator;
            typeof(SelroVanNetworkManager).GetProperty("Options").SetValue(manager, CommandLineOptions.Parse(
                new[] { "player", "--character", "Brom", "--class", "warrior", "--race", "human" }));

            var roster = new List<CharacterSummary>();
            var created = new List<CharacterCreateRequest>();
            string selected = null;
            host.StartHost();
            NetworkServer.ReplaceHandler<LoginRequest>((conn, request) => conn.Send(new LoginResponse { Success = true }), false);
            NetworkServer.RegisterHandler<CharacterListRequest>((conn, request) =>
                conn.Send(new CharacterListResponse { Characters = roster.ToArray(), MaxCharacters = 8 }), false);
            NetworkServer.RegisterHandler<CharacterCreateRequest>((conn, request) =>
            {
                created.Add(request);
                roster.Add(new CharacterSummary { Name = request.Name, Class = request.Class, Race = request.Race, Level = 1 });
                conn.Send(new CharacterCreateResponse { Success = true });
                conn.Send(new CharacterListResponse { Characters = roster.ToArray(), MaxCharacters = 8 });
            }, false);
            NetworkServer.RegisterHandler<CharacterSelectRequest>((conn, request) => selected = request.Name, false);

            ConsoleWindow console = ConsoleWindow.Build(canvas, null);
            SessionFlow.Build(canvas, console);
            Frames(6);

            CharacterCreateRequest made = Assert.Single(created);
            Assert.Equal("Brom", made.Name);
            Assert.Equal("warrior", made.Class);
            Assert.Equal("human", made.Race);
            Assert.Equal("Brom", selected);
            Directory.Delete(folder, true);
        }
    }

    /// <summary>The server's side of the item menu, on the game's own network manager as a host.</summary>
    public sealed class UiServerTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "selrovan-ui-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            EngineLoop.Shutdown();
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        private static void Frames(int count)
        {
            for (int i = 0; i < count; i++) EngineLoop.RunFrame();
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string sub in Directory.GetDirectories(from)) Copy(sub, Path.Combine(to, Path.GetFileName(sub)));
        }

        private static string Shipped([CallerFilePath] string here = "") =>
            Path.Combine(Path.GetDirectoryName(here), "..", "..", "Assets", "StreamingAssets");

        [Fact]
        public void ItemMenuListsTheRulesRowsAndOnlyAnOfferedRowIsCarriedOut()
        {
            Copy(Shipped(), Path.Combine(folder, "Assets", "StreamingAssets"));
            Application.dataPath = Path.Combine(folder, "Assets");
            SelroVanNetworkManager manager = null;
            AccountAuthenticator authenticator = null;
            EngineLoop.LoadScene(() =>
            {
                var prefabs = new GameObject("Prefabs");
                prefabs.SetActive(false);
                var player = new GameObject("Player");
                player.transform.SetParent(prefabs.transform, false);
                player.AddComponent<NetworkIdentity>();
                player.AddComponent<CharacterView>();
                var network = new GameObject("NetworkManager");
                authenticator = network.AddComponent<AccountAuthenticator>();
                manager = network.AddComponent<SelroVanNetworkManager>();
                manager.transport = network.AddComponent<Transport>();
                manager.authenticator = authenticator;
                manager.playerPrefab = player;
            });
            authenticator.ClientAccount = "menus";
            authenticator.ClientPassword = "secret1";
            manager.StartHost();
            Frames(3);
            NetworkClient.RegisterHandler<CharacterCreateResponse>(_ => { });
            NetworkClient.RegisterHandler<CharacterListResponse>(_ => { });
            NetworkClient.Send(new CharacterCreateRequest { Name = "Menna", Class = "warrior", Race = "tieran human" });
            Frames(2);
            NetworkClient.Send(new CharacterSelectRequest { Name = "Menna" });
            Frames(2);
            SelroVan.Rules.Character menna = NetworkClient.localPlayer.GetComponent<CharacterView>().Character;
            Item bread = ItemCatalog.Create(51002);
            menna.Inventory.Add(bread);

            var menus = new List<ItemMenuResponse>();
            NetworkClient.RegisterHandler<ItemMenuResponse>(menus.Add);
            NetworkClient.Send(new ItemMenuRequest { Handle = bread.InstanceId });
            NetworkClient.Send(new ItemMenuRequest { Handle = 999999 });
            Frames(2);
            Assert.Equal(2, menus.Count);
            Assert.Contains(menus[0].Rows, row => row.Action == (byte)ItemAction.Eat && row.Enabled);
            Assert.DoesNotContain(menus[0].Rows, row => row.Action == (byte)ItemAction.Equip);
            Assert.Empty(menus[1].Rows);

            // Bread offers no bed to sleep on, so that row is refused without running; Drop is offered.
            var heard = new List<string>();
            NetworkClient.RegisterHandler<GameMessageEvent>(message => heard.Add(message.Text));
            NetworkClient.Send(new InventoryActionRequest { Handle = bread.InstanceId, Action = (byte)ItemAction.Bed });
            Frames(2);
            Assert.Equal(new[] { "You can't do that now." }, heard);
            NetworkClient.Send(new InventoryActionRequest { Handle = bread.InstanceId, Action = (byte)ItemAction.Drop });
            Frames(2);
            Assert.DoesNotContain(bread, menna.Inventory);
        }
    }
}
