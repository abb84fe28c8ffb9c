/*
 * These tests drive the client's windows through StandInDevices key presses and clicks, or through
 * Mirror messages sent with NetworkClient, then run frames so the host can process them.
 * Assertions read screen text, item or character state, or UI objects found in the scene. Each
 * test opens its own host GameRun, which is disposed when the test ends.
 */
using System.Collections.Generic;
using Mirror;
using SelroVan.Game;
using SelroVan.Net;
using SelroVan.Rules;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Items;
using SelroVan.Rules.Ui;
using UnityEngine;
using Xunit;

namespace SelroVan.Tests
{
    /// <summary>The client's windows, in the player's scene, against the host's own server.</summary>
    public sealed class UiTests
    {
        [Fact]
        public void InventoryWindowListsTheCarriedItemAndItsRightClickMenuEquips()
        {
            using var run = new GameRun(GameRun.Host);
            Item cap = ItemCatalog.Create(51001);
            run.Player.Inventory.Add(cap);

            // Pressing i opens the inventory, and the frames let the window draw.
            StandInDevices.PressKey("i", 0f);
            run.Frames(3);
            Assert.Contains("a leather cap", run.Screen);

            // A right click opens the item's menu; its Equip row equips.
            Assert.True(StandInDevices.Click("a leather cap", true));
            run.Frames(3);
            // The right click only opens the menu, so nothing is worn yet.
            Assert.False(cap.IsWorn);
            Assert.True(StandInDevices.Click("Equip", false));
            run.Frames(3);
            Assert.True(cap.IsWorn);
        }

        [Fact]
        public void ItemMenuListsTheRulesRowsAndOnlyAnOfferedRowIsCarriedOut()
        {
            using var run = new GameRun(GameRun.Host);
            Item bread = ItemCatalog.Create(51002);
            run.Player.Inventory.Add(bread);

            var menus = new List<ItemMenuResponse>();
            // Replies are collected in arrival order, so menus[0] answers the bread request.
            NetworkClient.RegisterHandler<ItemMenuResponse>(menus.Add);
            NetworkClient.Send(new ItemMenuRequest { Handle = bread.InstanceId });
            // No item has this handle, so its reply must list no rows.
            NetworkClient.Send(new ItemMenuRequest { Handle = 999999 });
            run.Frames(2);
            Assert.Equal(2, menus.Count);
            // For bread, Eat is listed and enabled, and Equip is absent.
            Assert.Contains(menus[0].Rows, row => row.Action == (byte)ItemAction.Eat && row.Enabled);
            Assert.DoesNotContain(menus[0].Rows, row => row.Action == (byte)ItemAction.Equip);
            Assert.Empty(menus[1].Rows);

            // Bread offers no bed to sleep on, so that row is refused without running; Drop is offered.
            var heard = new List<string>();
            NetworkClient.RegisterHandler<GameMessageEvent>(message => heard.Add(message.Text));
            NetworkClient.Send(new InventoryActionRequest { Handle = bread.InstanceId, Action = (byte)ItemAction.Bed });
            run.Frames(2);
            // The refused Bed row yields only this message.
            Assert.Equal(new[] { "You can't do that now." }, heard);
            NetworkClient.Send(new InventoryActionRequest { Handle = bread.InstanceId, Action = (byte)ItemAction.Drop });
            run.Frames(2);
            // Drop is carried out, and the bread leaves the inventory.
            Assert.DoesNotContain(bread, run.Player.Inventory);
        }

        [Fact]
        public void AKnownTrapsRingFollowsItAsTheKeeperWalks()
        {
            using var run = new GameRun(GameRun.Host);
            // Staff see every trap within sight.
            run.Player.Level = 71;
            // The setter shares the player's kingdom and stands 4 units off the player's Y.
            Traps.Set(new Character { Name = "Setter", Level = 20, Kingdom = run.Player.Kingdom, X = run.Player.X, Y = run.Player.Y + 4f }, TrapType.Trip);
            run.Frames(30);
            // The ring's screen position is recorded before the player walks.
            Vector2 before = ShownRing().anchoredPosition;

            // The camera follows the keeper, so the trap's ring must move across the screen.
            StandInDevices.PressKey("d", 1f);
            // Holding d moves the player, and 60 frames give the camera time to follow.
            run.Frames(60);

            Assert.NotEqual(before, ShownRing().anchoredPosition);
        }

        [Fact]
        public void APlayerWhoSitsIsShownRestingOnThePoseBar()
        {
            using var run = new GameRun(GameRun.Host);

            run.Type("/sit");
            run.Frames(3);

            // The bar is found by its object name, and an index of 1 stands for sitting.
            SelroVan.UI.BubbleBar pose = System.Array.Find(Object.FindObjectsByType<SelroVan.UI.BubbleBar>(FindObjectsSortMode.None), bar => bar.name == "Position Bar");
            Assert.Equal(1, pose.Selected);
        }

        private static RectTransform ShownRing()
        {
            // Exactly one TrapLayer must exist, and only its active children count as shown rings.
            Transform layer = Assert.Single(Object.FindObjectsByType<SelroVan.UI.TrapLayer>(FindObjectsSortMode.None)).transform;
            var shown = new List<RectTransform>();
            for (int i = 0; i < layer.childCount; i++)
                if (layer.GetChild(i).gameObject.activeSelf) shown.Add((RectTransform)layer.GetChild(i));
            // Single requires that exactly one ring is visible.
            return Assert.Single(shown);
        }
    }
}
