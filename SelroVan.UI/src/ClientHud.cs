using System.Collections.Generic;
using Mirror;
using TMPro;
using UnityEngine;

namespace SelroVan.UI
{
    /// <summary>
    /// The client's interface, on the canvas: builds every window once, the layers drawn over
    /// the world and the ground scatter and weather in it, and begins each part's session
    /// whenever the client connects.
    /// </summary>
    [AddComponentMenu("SelroVan/Client HUD")]
    [RequireComponent(typeof(Canvas))]
    public class ClientHud : MonoBehaviour
    {
        [SerializeField] private TMP_FontAsset font;
        [SerializeField] private float fontSize = 14f;
        [SerializeField] private Sprite frameArt;
        [SerializeField] private Sprite buttonArt;
        [SerializeField] private SkyDialArt skyArt;

        private readonly List<IClientSession> sessions = new List<IClientSession>();
        private bool built;
        private bool connected;

        private void Awake() => Build();

        /// <summary>Builds everything once; later calls do nothing.</summary>
        public void Build()
        {
            if (built) return;
            built = true;
            var root = (RectTransform)transform;

            // Drawn first, so the windows stand over the tint, the trap rings and the bubbles.
            Overlay<SkyTint>("Sky Tint", root, false);
            Overlay<TrapLayer>("Trap Layer", root, true).Font = font;
            Overlay<SpeechBubbleLayer>("Speech Bubbles", root, true).Font = font;

            // On a phone the windows keep out of the notch and the rounded corners.
            var area = UiFactory.Stretch(UiFactory.Rect("Safe Area", root));
            area.gameObject.AddComponent<SafeAreaInset>();

            FeedbackWindow.Build(area, font, fontSize, frameArt, null, buttonArt);
            InventoryWindow.Build(area, font, fontSize + 2f, frameArt);
            SkillbookWindow.Build(area, font, fontSize + 2f, frameArt);
            ScoreWindow.Build(area, font, fontSize, frameArt);
            WarWindow.Build(area, font, fontSize - 1f, frameArt);
            WorldEditorWindow.Build(area, font, fontSize - 1f, frameArt, buttonArt);
            GroupFrames.Build(area, font, null, null);
            StatusRow.Build(area, skyArt, null, null, new Sprite[3], new Sprite[4]);
            // The console the session flow and the server's text go to.
            SessionFlow.Build(area, ConsoleWindow.Build(area, font, fontSize));
            TrapChooser.Build(area, font, fontSize + 1f);
            ItemContextMenu.Build(area, font, fontSize + 1f);
            DirectionPad.Build(area);
            TooltipLayer.Build(area, font, fontSize - 1f);
            // Last, so the one pass that finds the draggable windows finds them all.
            WindowLayoutClient.Build(area);

            // The ground's marks and the falling weather belong to the world, not the canvas.
            new GameObject("Season Scatter").AddComponent<SeasonScatter>();
            new GameObject("Weather Layer").AddComponent<WeatherLayer>();

            sessions.Clear();
            foreach (MonoBehaviour part in GetComponentsInChildren<MonoBehaviour>(true))
                if (part is IClientSession session) sessions.Add(session);
        }

        /// <summary>
        /// A canvas of its own over the whole screen for a layer drawn over the world; the ones
        /// placing things at screen points count in the world's art pixels.
        /// </summary>
        private static T Overlay<T>(string name, RectTransform root, bool pixelPerfect) where T : Component
        {
            var rect = UiFactory.Stretch(UiFactory.Rect(name, root));
            rect.gameObject.AddComponent<Canvas>();
            if (pixelPerfect) rect.gameObject.AddComponent<PixelPerfectCanvas>();
            return rect.gameObject.AddComponent<T>();
        }

        private void Update()
        {
            // Each connection is a new session: every part rebinds its handlers and forgets
            // what the last one left.
            bool now = NetworkClient.isConnected;
            if (now && !connected)
            {
                foreach (IClientSession session in sessions) session.BeginSession();
            }
            connected = now;
        }
    }
}
