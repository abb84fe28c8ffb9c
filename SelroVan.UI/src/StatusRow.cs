using SelroVan.Game;
using SelroVan.Net;
using SelroVan.Rules;
using SelroVan.Rules.Combat;
using Mirror;
using UnityEngine;

namespace SelroVan.UI
{
    /// <summary>
    /// The two ways this keeper is carried, side by side: HOW they stand and HOW they mean to
    /// fight, with the sky dial between them.
    /// </summary>
    [AddComponentMenu("SelroVan/Status Row")]
    public class StatusRow : MonoBehaviour
    {
        public const float Spacing = 12f;

        /// <summary>
        /// Indexed by the pose bar's slot: 0 sleep, 1 rest, 2 stand, matching PoseIndexOf.
        /// </summary>
        static readonly string[] PoseVerbs = { "/sleep", "/rest", "/stand" };

        /// <summary>
        /// Indexed by the strategy bar's slot, which is also the integer value of
        /// ClientSkillState.Strategy as read in OnStrategyChanged.
        /// </summary>
        static readonly string[] StrategyVerbs =
        {
            "/strategy flee", "/strategy defend", "/strategy engage", "/strategy assault"
        };

        [SerializeField] BubbleBar pose;
        [SerializeField] BubbleBar strategy;
        [SerializeField] SkyDial dial;
        bool subscribed;

        public static StatusRow Build(
            RectTransform parent, SkyDialArt art,
            Sprite bubbleEmpty, Sprite bubbleFilled,
            Sprite[] poseGlyphs, Sprite[] strategyGlyphs)
        {
            var go = new GameObject("Status Row", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var row = go.AddComponent<StatusRow>();
            row.Construct(art, bubbleEmpty, bubbleFilled, poseGlyphs, strategyGlyphs);
            return row;
        }

        void Construct(
            SkyDialArt art, Sprite bubbleEmpty, Sprite bubbleFilled,
            Sprite[] poseGlyphs, Sprite[] strategyGlyphs)
        {
            var rect = (RectTransform)transform;
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0f);
            rect.pivot = new Vector2(0.5f, 0f);
            // Just above the toolbar; the three cells then sit side by side along that baseline.
            rect.anchoredPosition = new Vector2(0f, Toolbar.TopOfBar + 6f);
            rect.sizeDelta = new Vector2(0f, 64f);

            // The projection panel, centred on the baseline.
            dial = SkyDial.Build(rect, art);
            var dialRect = (RectTransform)dial.transform;
            dialRect.anchorMin = dialRect.anchorMax = new Vector2(0.5f, 0f);
            dialRect.pivot = new Vector2(0.5f, 0f);
            dialRect.anchoredPosition = Vector2.zero;

            pose = BubbleBar.Build(rect, "Position Bar", bubbleEmpty, bubbleFilled, poseGlyphs);
            Beside(pose, -1);

            strategy = BubbleBar.Build(rect, "Strategy Bar", bubbleEmpty, bubbleFilled, strategyGlyphs);
            Beside(strategy, +1);

            // No selection until the first authoritative projection says otherwise -- lying a
            // pose in until then would invite a command for a posture the body may not be in.
            pose.Select(-1);
            // Wired here as well as in OnEnable, because OnEnable fires inside AddComponent,
            // before Construct has made the bars.
            strategy.Select(-1);
            Wire();
        }

        void OnEnable() { Wire(); }
        void OnDisable() { Unwire(); }
        void OnDestroy() { Unwire(); }

        void Wire()
        {
            if (pose != null)
                pose.Clicked = index => Send(PoseVerbs[index]);
            if (strategy != null)
                strategy.Clicked = index => Send(StrategyVerbs[index]);

            // The flag stops a second subscription when Construct and OnEnable both call this.
            if (!subscribed && strategy != null)
            {
                ClientSkillState.StrategyChanged += OnStrategyChanged;
                subscribed = true;
            }
        }

        void Unwire()
        {
            if (!subscribed) return;
            ClientSkillState.StrategyChanged -= OnStrategyChanged;
            subscribed = false;
        }

        void OnStrategyChanged()
        {
            if (strategy != null)
                strategy.Select((int)ClientSkillState.Strategy);
        }

        /// Hangs one bar off its half of the panel, flush against it.
        void Beside(BubbleBar bar, int side)
        {
            var rect = (RectTransform)bar.transform;
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0f);
            rect.pivot = new Vector2(0.5f, 0f);
            const float Gap = 44f;
            // Half the bar's width plus the gap; for a 120-wide bar that is 104, which puts its
            // near edge 44 from the panel centre.
            var x = Gap + (rect.sizeDelta.x / 2f);
            rect.anchoredPosition = new Vector2(side * x, 0f);
        }

        void LateUpdate()
        {
            var online = NetworkClient.active
                && NetworkClient.localPlayer != null;
            Show(online);
            // The bars and dial are hidden while there is no local player, and no selection is
            // pushed.
            if (!online || pose == null) return;

            var body = NetworkClient.localPlayer.GetComponent<CharacterView>();
            if (body == null) return;

            // Set every frame from the body, so the pose bar always follows the server's posture.
            pose.Select(PoseIndexOf((Position)body.PositionValue));

            // Polled as well as subscribed.
            var chosen = (int)ClientSkillState.Strategy;
            // Checked against the current selection so Select runs only when the strategy has
            // actually moved.
            if (strategy != null && strategy.Selected != chosen)
                strategy.Select(chosen);
        }

        void Show(bool on)
        {
            Toggle(pose != null ? pose.gameObject : null, on);
            Toggle(strategy != null ? strategy.gameObject : null, on);
            Toggle(dial != null ? dial.gameObject : null, on);
        }

        static void Toggle(GameObject go, bool on)
        {
            if (go != null && go.activeSelf != on) go.SetActive(on);
        }

        /// Maps the wire position to the three-state pose bar.
        public static int PoseIndexOf(Position position)
        {
            switch (position)
            {
                case Position.Sleeping: return 0;   // SLEEP: off the feet
                case Position.Resting:
                case Position.Sitting: return 1;   // REST: low, but awake
                case Position.Standing: return 2;  // STAND
                // Any other position leaves the pose bar with nothing selected.
                default:               return -1;  // neither end
            }
        }

        static void Send(string line)
        {
            // A click while disconnected is dropped, not queued.
            if (!NetworkClient.isConnected) return;
            NetworkClient.Send(new CommandRequest { Line = line });
        }
    }
}
