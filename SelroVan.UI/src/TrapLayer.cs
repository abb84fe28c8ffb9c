/*
 * Draws a tinted ring with a caption over each trap position known to the local character, using a
 * pool of marks reused frame to frame. Every LateUpdate, each trap is projected through IsoView
 * and the main camera into canvas units, and a pooled mark is placed there and coloured by
 * ownership. Marks left unused that frame are deactivated. One procedurally drawn white ring
 * sprite is shared by all marks.
 */
using System.Collections.Generic;
using SelroVan.Game;
using SelroVan.Rules;
using SelroVan.Rules.Combat;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Character = SelroVan.Game.CharacterView;

namespace SelroVan.UI
{
    /// <summary>
    /// A ring round every trap THIS keeper can see, drawn over the world once per frame,
    /// with a caption naming the trap and its kingdom.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    [AddComponentMenu("SelroVan/Trap Layer")]
    public class TrapLayer : MonoBehaviour
    {
        /// Mine and theirs.
        public static readonly Color Friendly = new Color(0.35f, 0.65f, 1f, 0.85f);
        /// <summary>
        /// Trap ownership picks the tint: Friendly for the local keeper's own traps, Enemy
        /// otherwise.
        /// </summary>
        public static readonly Color Enemy = new Color(1f, 0.35f, 0.35f, 0.85f);

        [SerializeField] public float FontSize = 11f;
        [SerializeField] public TMP_FontAsset Font;

        const int RimThickness = 2;
        const int RingPixels = 96;
        const float CaptionDrop = 14f;

        Canvas canvas;
        /// <summary>
        /// Optional; when present, its scale converts screen pixels into this canvas's units.
        /// </summary>
        PixelPerfectCanvas pixels;
        /// <summary>
        /// Marks persist between frames and are reused in index order, so a stable trap count
        /// spawns no new objects.
        /// </summary>
        readonly List<Mark> pool = new List<Mark>();
        /// Marks handed out so far this frame.
        int drawn;
        /// Built once and shared; drawn white so each mark's tint colours it.
        Sprite ring;

        class Mark
        {
            public RectTransform Root;
            public Image Ring;
            public TextMeshProUGUI Caption;
        }

        void Awake()
        {
            canvas = GetComponent<Canvas>();
            pixels = GetComponent<PixelPerfectCanvas>();
        }

        static Character Self()
        {
            if (!NetworkClient.active || NetworkClient.localPlayer == null) return null;
            return NetworkClient.localPlayer.GetComponent<Character>();
        }

        void LateUpdate()
        {
            var self = Self();
            var traps = self != null ? self.KnownTraps : null;

            // With no player, no traps or no main camera, every mark in the pool is hidden.
            if (traps == null || traps.Length == 0 || Camera.main == null)
            {
                HideFrom(0);
                return;
            }

            var shown = 0;
            // This frame's pool index restarts at zero, so the first visible trap reuses pool[0].
            drawn = 0;
            foreach (var mark in traps)
                if (Draw(mark, Camera.main)) shown++;

            // Draw advances drawn exactly when it returns true, so shown equals the count of pool
            // entries used this frame.
            HideFrom(shown);
        }

        bool Draw(TrapMark mark, Camera camera)
        {
            // A point behind the camera projects with z at or below zero, and it takes no mark or
            // pool slot.
            var point = camera.WorldToScreenPoint(IsoView.Visual(new Vector3(mark.X, mark.Y, 0f)));
            if (point.z <= 0f) return false;   // behind the camera

            var made = Take(drawn++);
            // The scale is floored at 1, so marks are never spread wider than the screen
            // positions. For example, at scale 2 a point at x = 402 lands at 201.
            var scale = pixels != null ? pixels.Scale : 1f;
            if (scale < 1f) scale = 1f;

            made.Root.anchoredPosition = new Vector2(Mathf.Round(point.x / scale), Mathf.Round(point.y / scale));

            // This is 192 units, twice the 96-pixel texture, then squashed per axis by IsoView's
            // radius scale when that view is on.
            const float NativeSize = RingPixels * 2f;
            var viewScale = IsoView.Enabled ? IsoView.RadiusScale : Vector2.one;
            made.Ring.rectTransform.sizeDelta = new Vector2(NativeSize * viewScale.x, NativeSize * viewScale.y);
            made.Ring.color = mark.Mine ? Friendly : Enemy;
            made.Caption.text = CaptionFor(mark);
            made.Caption.color = made.Ring.color;

            if (!made.Root.gameObject.activeSelf) made.Root.gameObject.SetActive(true);
            return true;
        }

        /// The caption under a ring: the trap's kind and its kingdom.
        public static string CaptionFor(TrapMark mark)
        {
            // This yields the trap kind's name followed by " trap -- " and the kingdom's enum
            // name.
            return SelroVan.Rules.Combat.TrapTrigger.Name((TrapType)mark.Type) + " trap -- " + ((Kingdom)mark.Kingdom).ToString();
        }

        /// <summary>
        /// The index is the mark's place in this frame's order; the mark at that place in the
        /// pool is reused, and a new one is spawned only when the pool is too short.
        /// </summary>
        Mark Take(int index)
        {
            if (index < pool.Count) return pool[index];
            return Spawn();
        }

        /// <summary>
        /// Marks are taken from index 0 upward and activated, so the first used active marks are
        /// this frame's. Any active marks past that count are switched off.
        /// </summary>
        void HideFrom(int used)
        {
            var seen = 0;
            foreach (var made in pool)
            {
                if (!made.Root.gameObject.activeSelf) continue;
                if (seen++ >= used) made.Root.gameObject.SetActive(false);
            }
        }

        Mark Spawn()
        {
            var root = UiFactory.Rect("Trap", (RectTransform)transform);
            root.anchorMin = root.anchorMax = Vector2.zero;
            root.pivot = new Vector2(0.5f, 0.5f);
            // A zero-size root makes its centre the trap point; the ring and caption are
            // positioned relative to it.
            root.sizeDelta = Vector2.zero;

            var ringRect = UiFactory.Rect("Ring", root);
            ringRect.anchorMin = ringRect.anchorMax = new Vector2(0.5f, 0.5f);
            ringRect.pivot = new Vector2(0.5f, 0.5f);
            ringRect.anchoredPosition = Vector2.zero;

            var ring = ringRect.gameObject.AddComponent<Image>();
            ring.sprite = Ring();
            ring.type = Image.Type.Simple;
            ring.raycastTarget = false;

            var caption = UiFactory.Text(root, Font, FontSize, string.Empty, TextAlignmentOptions.Center, false);
            var captionRect = (RectTransform)caption.transform;
            captionRect.anchorMin = captionRect.anchorMax = new Vector2(0.5f, 0.5f);
            captionRect.pivot = new Vector2(0.5f, 1f);
            // The top pivot hangs the caption CaptionDrop units below the trap point.
            captionRect.anchoredPosition = new Vector2(0f, -CaptionDrop);
            captionRect.sizeDelta = new Vector2(160f, 16f);
            caption.textWrappingMode = TextWrappingModes.NoWrap;
            caption.raycastTarget = false;

            var made = new Mark { Root = root, Ring = ring, Caption = caption };
            pool.Add(made);
            // A spawned mark stays hidden until Draw fills it in and activates it.
            root.gameObject.SetActive(false);
            return made;
        }

        /// The ring: a thin white circle. It names NO colour, so the mark's enemy/friendly
        /// tint reaches it whole.
        Sprite Ring()
        {
            // The texture is built once on the first spawn, and every later mark reuses the cached
            // sprite.
            if (ring != null) return ring;

            var texture = new Texture2D(RingPixels, RingPixels, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Clamp,
            };
            // Pixel centres sit on whole coordinates, so the centre of a 96-pixel texture is 47.5.
            // The rim spans radii from 45.5 to 47.5, about two pixels along the edge.
            var centre = RingPixels / 2f - 0.5f;
            var outer = centre;
            var inner = outer - RimThickness;
            // Outside the rim the pixels are transparent, so only the rim takes the mark's tint.
            var empty = new Color(1f, 1f, 1f, 0f);
            for (var y = 0; y < RingPixels; y++)
            for (var x = 0; x < RingPixels; x++)
            {
                var dx = x - centre;
                var dy = y - centre;
                var radius = Mathf.Sqrt(dx * dx + dy * dy);
                texture.SetPixel(x, y, radius <= outer && radius >= inner ? Color.white : empty);
            }
            texture.Apply();
            ring = Sprite.Create(texture, new Rect(0, 0, RingPixels, RingPixels), new Vector2(0.5f, 0.5f), SelroVanPixelsPerUnit);
            return ring;
        }

        /// Pixels per unit of the ring sprite.
        public const float SelroVanPixelsPerUnit = 32f;
    }
}
