// Stand-in for the Unity engine, written from this tree's callers: the start program's scene, the
// objects the game's scene would hold. The engine reads them from the scene file; here they are
// made in code.
using System;
using System.Collections.Generic;
using Mirror;
using SelroVan.Game;
using SelroVan.Net;
using SelroVan.Rules.Items;
using SelroVan.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Tilemaps;

namespace UnityPlayer
{
    /// <summary>The objects the game's scene holds.</summary>
    public static class Scene
    {
        /// <summary>
        /// Loads the scene as the engine does: the objects are built under an inactive prefab
        /// holder, then woken.
        /// </summary>
        public static void Load()
        {
            var prefabs = new GameObject("Prefabs");
            EngineLoop.LoadScene(() =>
            {
                prefabs.SetActive(false);
                Build(prefabs.transform);
            });
        }

        /// <summary>
        /// Creates the scene's objects and sets their fields. Every Awake and OnEnable runs after
        /// this returns, as when the engine loads a scene, so fields set here are there in Awake.
        /// A prefab is an object kept under the inactive <paramref name="prefabs"/> holder:
        /// Instantiate copies it as an active object with its components and saved fields.
        /// </summary>
        internal static void Build(Transform prefabs)
        {
            var camera = new GameObject("Main Camera");
            camera.transform.position = new Vector3(0f, 0f, -10f);
            camera.AddComponent<Camera>();

            camera.AddComponent<CameraFollow>();

            new GameObject("EventSystem", typeof(EventSystem));

            // The prefabs: the player's body, the body every mobile and bot is given, and the
            // networked objects for ground piles and scenery.
            GameObject player = Prefab(prefabs, "Player");
            player.AddComponent<NetworkIdentity>();
            player.AddComponent<CharacterView>();
            player.AddComponent<NetworkTransformBase>();
            player.AddComponent<CharacterMovement>();
            player.AddComponent<PlayerCombatInput>();
            player.AddComponent<TargetPicker>();
            player.AddComponent<LootInput>();
            player.AddComponent<ShopInput>();
            player.AddComponent<WorldEditInput>();
            player.AddComponent<CharacterSprite>();

            GameObject mob = Prefab(prefabs, "Mob");
            mob.AddComponent<NetworkIdentity>();
            mob.AddComponent<CharacterView>();
            mob.AddComponent<NetworkTransformBase>();
            mob.AddComponent<NpcBehaviour>();
            mob.AddComponent<CharacterSprite>();

            GameObject groundItem = Prefab(prefabs, "Ground Item");
            groundItem.AddComponent<NetworkIdentity>();
            groundItem.AddComponent<GroundItemTag>();
            groundItem.AddComponent<GroundItemArt>();
            groundItem.AddComponent<SpriteRenderer>();

            GameObject decor = Prefab(prefabs, "Decor");
            decor.AddComponent<NetworkIdentity>();
            decor.AddComponent<DecorView>();
            decor.AddComponent<SpriteRenderer>();

            // The world the server runs: the grid the crossroads area is placed on, combat, the
            // ground and the scenery, and the watchers over rooms, portals and stairs.
            var world = new GameObject("World");
            world.AddComponent<WorldGrid>();
            world.AddComponent<CombatService>();
            world.AddComponent<GroundItemSpawner>().ItemPrefab = groundItem;
            world.AddComponent<DecorSpawner>().DecorPrefab = decor;
            world.AddComponent<MaskPainter>();
            world.AddComponent<MobGreeter>();
            world.AddComponent<PortalWatcher>();
            world.AddComponent<StairwellWatcher>();

            // The art libraries, with blank placeholder art: the one piece of scenery the world
            // editor places (with no art of its own, its swatch shows its key and a placed piece
            // keeps the decor prefab's sprite), an icon for every kind of item, the ground's
            // tilemap, and the projectiles skills fire.
            var art = new GameObject("Art");
            var blank = Sprite.Create(new Texture2D(32, 32, TextureFormat.RGBA32, false), new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f), 32f);
            art.AddComponent<DecorArtLibrary>().SetArt(new[]
            {
                new DecorArtLibrary.Entry { key = "ruins.arch.temple", tab = "Temple ruins" },
            });
            var icons = new List<ItemArtLibrary.Entry>();
            foreach (string type in Enum.GetNames(typeof(ItemType)))
                icons.Add(new ItemArtLibrary.Entry { key = type.ToLowerInvariant(), sprite = blank });
            art.AddComponent<ItemArtLibrary>().SetArt(icons.ToArray());
            art.AddComponent<TileLibrary>().Ground = new GameObject("Ground").AddComponent<Tilemap>();
            art.AddComponent<ProjectileLayer>().SetArt(new[]
            {
                new ProjectileLayer.ProjectileArt { key = ProjectileLayer.DefaultKey, sprite = blank },
            });

            // The network manager with its transport, authenticator and interest management.
            var network = new GameObject("NetworkManager");
            Transport transport = network.AddComponent<Transport>();
            AccountAuthenticator authenticator = network.AddComponent<AccountAuthenticator>();
            network.AddComponent<StaffVisibilityInterest>();
            SelroVanNetworkManager manager = network.AddComponent<SelroVanNetworkManager>();
            manager.transport = transport;
            manager.authenticator = authenticator;
            manager.playerPrefab = player;
            manager.spawnPrefabs.Add(mob);

            // The canvas with the client's interface: every window, the console and the session
            // flow are built by its HUD.
            var canvas = new GameObject("Canvas", typeof(RectTransform));
            canvas.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.AddComponent<ClientHud>();
        }

        /// <summary>An object kept under the inactive prefab holder, to be copied by Instantiate.</summary>
        private static GameObject Prefab(Transform prefabs, string name)
        {
            var prefab = new GameObject(name);
            prefab.transform.SetParent(prefabs, false);
            return prefab;
        }
    }
}
