using System.IO;
using System.Linq;
using Mirror;
using SelroVan.Game;
using SelroVan.Rules.Items;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace SelroVan.Tests
{
    /// <summary>The pointer in the world and over the windows, and the phone's controls, in the player's scene.</summary>
    public sealed class ClickTests
    {
        [Fact]
        public void LeftClickOnAMobileInTheWorldSelectsIt()
        {
            // A staff run, so that /transfer is allowed; the 60 frames give the wolf time to
            // arrive.
            using var run = GameRun.Staff(GameRun.Host);
            run.Type("/transfer wolf");
            run.Frames(60);

            CharacterView wolf = CharacterRegistry.All.Single(view => view.Character.Name == "a grey wolf");
            Assert.True(StandInDevices.ClickAt(wolf.transform.position, false));
            run.Frames(2);
            Assert.Same(wolf, Targeting.Resolve(NetworkClient.localPlayer.GetComponent<CharacterView>()));
        }

        [Fact]
        public void PhonePadWalksThePlayerAndTheCameraTakesThePhoneFrame()
        {
            using var run = new GameRun(GameRun.Host);
            PhoneMode.Forced = true;
            try
            {
                float startX = NetworkClient.localPlayer.transform.position.x;
                PhoneControls.Direction = new Vector2(1f, 0f);
                run.Frames(30);
                // Thirty frames of walking right must carry the player more than half a unit.
                Assert.True(NetworkClient.localPlayer.transform.position.x > startX + 0.5f);
                Assert.Equal(Screen.width, Camera.main.GetComponent<PixelPerfectCamera>().refResolutionX);
            }
            finally
            {
                PhoneControls.Direction = Vector2.zero;
                PhoneMode.Forced = false;
            }
        }

        [Fact]
        public void InventoryTooltipStaysOnTheScreen()
        {
            using var run = new GameRun(GameRun.Host);
            run.Player.Inventory.Add(ItemCatalog.Create(51001));
            StandInDevices.PressKey("i", 0f);
            run.Frames(3);

            // The pointer rests on the row until its tip shows.
            StandInDevices.Click("a leather cap", false);
            run.Frames(60);
            // Single fails when there is no active tip or more than one, so this also checks that
            // exactly one tip shows.
            TMP_Text tip = Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None)
                .Single(text => text.isActiveAndEnabled && text.text.StartsWith("Object 'cap leather'"));
            var panel = (RectTransform)tip.transform.parent;
            // The left edge lies between 0 and the screen width minus the panel's width, so the
            // whole panel fits on the screen.
            Assert.InRange(panel.position.x, 0f, Screen.width - panel.rect.width);
        }
    }
}
