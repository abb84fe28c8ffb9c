using System.Collections.Generic;
using SelroVan.Game;
using SelroVan.Rules;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SelroVan.UI
{
    /// <summary>
    /// The moment, spoken (Communication.md): the words a player said, set
    /// over their head.
    ///
    /// <para>Nothing is stored. Each <see cref="SpeechEvent"/> that arrives
    /// becomes a bubble that lives for a while and then goes.</para>
    /// </summary>
    [AddComponentMenu("SelroVan/Speech Bubble Layer")]
    [RequireComponent(typeof(Canvas))]
    public class SpeechBubbleLayer : MonoBehaviour, IClientSession
    {
        public const float FontSize = 8f;

        public float MaxTextWidth = 112f;
        public int MaxLines = 3;

        /// <summary>Art pixels between a head with no plate over it -- your
        /// own -- and the bubble.</summary>
        [Tooltip("Art pixels between a head with no plate over it -- your own -- and the bubble.")]
        public float Lift = 3f;

        /// <summary>Art pixels between a head and the bubble when a nameplate
        /// sits between them: two rows and their lift.</summary>
        [Tooltip("Art pixels between a head and the bubble when a nameplate sits between them: two rows and their lift.")]
        public float AbovePlate = 25f;

        /// <summary>Art pixels between two bubbles from the same mouth.</summary>
        [Tooltip("Art pixels between two bubbles from the same mouth.")]
        public float StackGap = 2f;

        /// <summary>World units above the character's origin when the body's
        /// height cannot be measured.</summary>
        [Tooltip("World units above the character's origin when the body's height cannot be measured.")]
        public float HeightOffset = 0.7f;

        /// <summary>Characters further than this from the camera are not
        /// drawn.</summary>
        [Tooltip("Characters further than this from the camera are not drawn.")]
        public float MaxDistance = 30f;

        [Header("How long a bubble lives")]
        public float MinSeconds = 3f;
        public float SecondsPerCharacter = 0.06f;
        public float MaxSeconds = 8f;

        [Header("Colour")]
        public Color BoxColour = new Color(0f, 0f, 0f, 0.82f);
        public Color SayColour = new Color(0.93f, 0.96f, 0.98f);
        public Color YellColour = new Color(1.00f, 0.72f, 0.45f);

        [Header("Type")]
        public TMP_FontAsset Font;

        [Header("Art")]
        public Sprite BoxSprite;

        readonly List<Bubble> pool = new List<Bubble>();
        readonly Dictionary<CharacterView, CharacterSprite> anchors = new Dictionary<CharacterView, CharacterSprite>();

        /// <summary>
        /// What this frame has already put over each mouth, so two bubbles from
        /// one speaker stack rather than land on each other.
        /// </summary>
        readonly Dictionary<uint, float> stacked = new Dictionary<uint, float>();
        Canvas canvas;
        PixelPerfectCanvas pixels;

        void Awake()
        {
            canvas = GetComponent<Canvas>();
            pixels = GetComponent<PixelPerfectCanvas>();
        }

        void OnEnable()
        {
            BeginSession();
        }

        /// <summary>Clears every drawn bubble and registers the speech handler
        /// for the next session (<see cref="IClientSession"/>): the client
        /// outlives a session.</summary>
        public void BeginSession()
        {
            foreach (var bubble in pool) Retire(bubble);
            // Replacing the handler means a repeated BeginSession never stacks a second handler on
            // the same message.
            NetworkClient.ReplaceHandler<SpeechEvent>(OnSpeech, false);
        }

        void OnSpeech(SpeechEvent speech)
        {
            // A line that arrived empty draws nothing rather than a speaker
            // with no words.
            if (string.IsNullOrWhiteSpace(speech.Text)) return;

            var bubble = Take();
            bubble.Speaker = speech.Speaker;
            bubble.Text.color = ColourFor((SpeechKind)speech.Kind);
            bubble.Text.text = speech.Text;

            // Measured at the single fixed point size, capped at the widest
            // line and the most lines a bubble shows.
            var measured = bubble.Text.GetPreferredValues(speech.Text, MaxTextWidth, 0f);
            float lineHeight = LineHeight();

            float width = Mathf.Min(MaxTextWidth, Mathf.Ceil(measured.x));
            // Capped at MaxLines lines, matching the text's maxVisibleLines, so truncated text
            // never stretches the box.
            float height = Mathf.Min(MaxLines * lineHeight, Mathf.Ceil(measured.y));
            // The box adds 4 to the height and 8 to the width around the text, and Height is what
            // later bubbles from the same speaker stack on.
            bubble.Height = height + 4f;
            bubble.Root.sizeDelta = new Vector2(width + 8f, bubble.Height);

            // For example, 20 characters gives 3 + 1.2 = 4.2 s. The clamp keeps every bubble
            // between 3 and 8 s.
            float seconds = Mathf.Clamp(MinSeconds + SecondsPerCharacter * speech.Text.Length, MinSeconds, MaxSeconds);
            bubble.ExpiresAt = Time.unscaledTime + seconds;
            bubble.Live = true;
        }

        void LateUpdate()
        {
            if (!NetworkClient.active)
            {
                foreach (var bubble in pool) Retire(bubble);
                return;
            }

            var camera = Camera.main;
            var local = LocalCharacter();
            // The stacking offsets are per frame, so they must be cleared before any bubble is
            // placed.
            stacked.Clear();
            // Soonest to expire first, so it sits nearest the head.
            pool.Sort((bubbleA, bubbleB) => bubbleA.ExpiresAt.CompareTo(bubbleB.ExpiresAt));

            foreach (var bubble in pool)
            {
                if (!bubble.Live) continue;

                if (Time.unscaledTime >= bubble.ExpiresAt) { Retire(bubble); continue; }

                var view = ViewFor(bubble.Speaker);
                // A speaker no longer spawned ends the bubble for good, but a hidden speaker only
                // hides it, so the bubble can come back before it expires.
                if (view == null) { Retire(bubble); continue; }

                // A speaker beyond the local character's sight is hidden.
                if (local != null && view != local
                                  && Vector3.Distance(local.transform.position, view.transform.position) > local.KnownSightRadius)
                {
                    Hide(bubble);
                    continue;
                }

                if (camera == null) { Hide(bubble); continue; }
                var world = IsoView.Visual(view.transform.position) + Vector3.up * AnchorFor(view);
                if (Vector3.Distance(camera.transform.position, world) > MaxDistance) { Hide(bubble); continue; }

                var screen = camera.WorldToScreenPoint(world);
                // A zero or negative z is behind the camera, where the projected x and y would be
                // mirrored.
                if (screen.z <= 0) { Hide(bubble); continue; }

                float above = view == local ? Lift : AbovePlate;
                stacked.TryGetValue(bubble.Speaker, out float below);

                Place(bubble, screen, above + below);
                stacked[bubble.Speaker] = below + bubble.Height + StackGap;
            }
        }

        void Place(Bubble bubble, Vector3 screen, float above)
        {
            // Screen pixels are divided by the canvas's pixel scale into GUI units, and scales
            // under 1 are treated as 1.
            float scale = pixels != null ? pixels.Scale : 1f;
            if (scale < 1f) scale = 1f;

            // GUI units on the integer grid: a fractional origin blurs the
            // text and its 1 px frame even at scale 1.
            float x = Mathf.Round(screen.x / scale);
            // above is in GUI units and is added after the division, so the lift does not grow
            // with the pixel scale.
            float y = Mathf.Round(screen.y / scale) + above;
            bubble.Root.anchoredPosition = new Vector2(x, y);
            if (!bubble.Root.gameObject.activeSelf) bubble.Root.gameObject.SetActive(true);
        }

        /// <summary>
        /// A line's height at <see cref="FontSize"/>, scaled from the font's
        /// own metrics; 10.4 when there is no font to measure.
        /// </summary>
        float LineHeight()
        {
            if (Font == null || Font.faceInfo.pointSize <= 0) return 10.4f;
            // Scales the font's own line height from its native point size down to FontSize 8.
            return Font.faceInfo.lineHeight * (FontSize / Font.faceInfo.pointSize);
        }

        Color ColourFor(SpeechKind kind)
        {
            switch (kind)
            {
                case SpeechKind.Yell: return YellColour;
                case SpeechKind.Shout: return ShoutColour;
                default: return SayColour;
            }
        }

        public Color ShoutColour = new Color(0.98f, 0.90f, 0.55f);

        /// <summary>
        /// The height above the character's origin the bubble rests at: the
        /// character's own sprite headroom, or <see cref="HeightOffset"/> when
        /// it cannot be measured.
        /// </summary>
        float AnchorFor(CharacterView view)
        {
            if (view == null) return HeightOffset;
            if (!anchors.TryGetValue(view, out CharacterSprite sprite))
            {
                sprite = view.GetComponentInChildren<CharacterSprite>();
                // A null result is cached too, so a character without a CharacterSprite is not
                // searched again every frame.
                anchors[view] = sprite;
            }
            float headroom = sprite != null ? sprite.Headroom : 0f;
            return headroom > 0 ? headroom : HeightOffset;
        }

        static CharacterView ViewFor(uint netId)
        {
            if (NetworkClient.spawned.TryGetValue(netId, out var identity) && identity != null)
            {
                return identity.GetComponent<CharacterView>();
            }
            return null;
        }

        static CharacterView LocalCharacter()
        {
            var identity = NetworkClient.connection?.identity;
            return identity != null ? identity.GetComponent<CharacterView>() : null;
        }

        Bubble Take()
        {
            foreach (var bubble in pool)
            {
                // A retired bubble is reused before a new one is built, so the pool grows only to
                // the most bubbles live at once.
                if (!bubble.Live) return bubble;
            }
            var built = Build(pool.Count);
            pool.Add(built);
            return built;
        }

        static void Hide(Bubble bubble)
        {
            if (bubble.Root.gameObject.activeSelf) bubble.Root.gameObject.SetActive(false);
        }

        static void Retire(Bubble bubble)
        {
            bubble.Live = false;
            Hide(bubble);
        }

        Bubble Build(int index)
        {
            var bubble = new Bubble();
            var root = UiFactory.Rect($"Bubble {index}", canvas.transform);
            root.anchorMin = Vector2.zero;
            root.anchorMax = Vector2.zero;
            // Anchored to the canvas's bottom-left with its pivot at the bottom centre, so
            // anchoredPosition is the screen point and the box rises from it.
            root.pivot = new Vector2(0.5f, 0f);
            bubble.Root = root;

            bubble.Box = UiFactory.Panel(root, BoxColour, BoxSprite);
            bubble.Box.raycastTarget = false;

            var text = UiFactory.Text(root, Font, FontSize, string.Empty, TextAlignmentOptions.Center, false);
            text.textWrappingMode = TextWrappingModes.Normal;
            text.overflowMode = TextOverflowModes.Truncate;
            text.maxVisibleLines = MaxLines;
            text.raycastTarget = false;
            bubble.Text = text;

            root.gameObject.SetActive(false);
            return bubble;
        }

        class Bubble
        {
            public RectTransform Root;
            public Image Box;
            public TextMeshProUGUI Text;
            public uint Speaker;
            public float ExpiresAt;
            public float Height;
            public bool Live;
        }
    }
}
