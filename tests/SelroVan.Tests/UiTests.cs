using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using SelroVan.Game;
using SelroVan.Net;
using SelroVan.Persistence;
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
        public void SessionFlowCreatesTheMissingCharacterOnceAndSelectsIt()
        {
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
        }
    }
}
