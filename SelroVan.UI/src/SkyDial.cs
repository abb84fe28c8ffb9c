using SelroVan.Game;
using SelroVan.Rules;
using Mirror;
using UnityEngine;
using UnityEngine.UI;

namespace SelroVan.UI
{
    /// <summary>
    /// What the sky is doing tonight, with the weather laid on top.
    ///
    /// <para>A dial, the way an RPGMaker editor's day/night dial is, but with
    /// the weather strung around it. North is noon; the hands move clockwise,
    /// so the sun comes up in the east as it always has. The marker rides the
    /// rim rather than sitting behind the inner ring, because what matters is
    /// whether the hour has light in it.</para>
    /// </summary>
    [AddComponentMenu("SelroVan/Sky Dial")]
    public class SkyDial : MonoBehaviour
    {
        public const int Size = 64;
        public const float MarkerRadius = 26f;
        public const float InnerRadius = 17f;
        public const int HourAtTop = 12;

        const float IconSize = 32f;

        [SerializeField] SkyDialArt art;
        [SerializeField] Image sky, ring, marker;
        [SerializeField] Image[] icons;

        Texture2D composite;
        Sprite compositeSprite;
        int builtForSeason = -1;

        public static SkyDial Build(RectTransform parent, SkyDialArt art)
        {
            var go = new GameObject("Sky Dial", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var dial = go.AddComponent<SkyDial>();
            dial.art = art;
            dial.Construct();
            return dial;
        }

        void Construct()
        {
            ((RectTransform)transform).sizeDelta = new Vector2(Size, Size);
            sky = Layer("Sky", null);
            // Three icons from the first, hidden on the dry days: icons
            // walking in and out of the dial live would just be noise.
            icons = new[] { Layer("Weather 0", null), Layer("Weather 1", null), Layer("Weather 2", null) };
            foreach (var icon in icons)
            {
                icon.rectTransform.sizeDelta = new Vector2(IconSize, IconSize);
            }
            // The ring over the sky and the icons, and the marker over the ring.
            ring = Layer("Ring", art.Ring);
            marker = Layer("Now", art.Marker);
            if (art.Marker != null) marker.rectTransform.sizeDelta = art.Marker.rect.size;
        }

        Image Layer(string name, Sprite sprite)
        {
            var rect = UiFactory.Rect(name, transform);
            rect.pivot = rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = Vector2.zero;
            rect.sizeDelta = new Vector2(Size, Size);
            var image = rect.gameObject.AddComponent<Image>();
            image.sprite = sprite;
            image.raycastTarget = false;
            image.enabled = sprite != null;
            return image;
        }

        void LateUpdate()
        {
            var view = LocalCharacter();
            if (view == null || sky == null || marker == null || icons == null) return;

            // The sky is rebuilt only when the season it was built for changes.
            var season = WorldCalendar.SeasonOf(view.KnownMonth);
            // Also runs on the first frame, because builtForSeason starts at -1 and no season
            // casts to that.
            if ((int)season != builtForSeason) Composite(season);
            marker.rectTransform.anchoredPosition = MarkerOffset(view.KnownHour);
            Show(Describe(view.KnownSky, season));
        }

        /// <summary>Where an hour stands on the rim, measured clockwise from
        /// the top -- noon's angle. Kept apart from <see cref="MarkerOffset"/>
        /// because the angle is where the test is: it is the number "is north
        /// noon" reduces to, and the position is only the angle on a circle.</summary>
        public static float AngleOf(int hour)
        {
            // The double modulo keeps the result in 0..345 for any hour, negative or past 23: hour
            // 6 gives (6 - 12) % 24 = -6, then +24 and % 24 gives 18, so 270 degrees.
            return ((hour - HourAtTop) % 24 + 24) % 24 * 15f;
        }

        public static Vector2 MarkerOffset(int hour)
        {
            // Sine gives x and cosine gives y, so angle 0 points straight up and angles grow
            // clockwise: hour 15 is 45 degrees and lands at about (18, 18).
            float a = AngleOf(hour) * Mathf.Deg2Rad;
            // Rounded, so the marker sits on whole pixels at every hour.
            return new Vector2(Mathf.Round(Mathf.Sin(a) * MarkerRadius), Mathf.Round(Mathf.Cos(a) * MarkerRadius));
        }

        /// <summary>The hour a point on the face stands over, inverting
        /// <see cref="AngleOf"/>/<see cref="MarkerOffset"/>: top is
        /// <see cref="HourAtTop"/>, and the hour counts clockwise in fifteen
        /// degrees.</summary>
        public static int HourAt(int x, int textureY, int size)
        {
            // atan2's argument order is what makes this clockwise from the
            // top: the angle from "up".
            float centre = (size - 1) / 2f;
            float dx = x - centre, dy = textureY - centre;
            float degrees = Mathf.Atan2(dx, dy) * Mathf.Rad2Deg;
            if (degrees < 0) degrees += 360;
            // The Min keeps a point at exactly 360 degrees in the last hour rather than a 25th.
            // For example, 90 degrees gives 90 / 15 = 6, then (6 + 12) % 24 = 18.
            return (Mathf.Min(23, (int)(degrees / 15f)) + HourAtTop) % 24;
        }

        /// <summary>Which disc stands in an hour's lane (Weather.md): full day
        /// where the sun is up, the twilight where it is climbing or going
        /// down, the night where it is not.</summary>
        public static int DiscFor(int hour, Season season)
        {
            switch (WorldClock.SunAt(hour))
            {
                // These returns are indexes into the discs array built in Composite: 0 night, 1
                // twilight, 2 day. The two must change together.
                case Sunlight.Light: return 2;
                case Sunlight.Set:
                case Sunlight.Rise: return 1;
                default: return 0;
            }
        }

        /// <summary>What the rim shows for one sky, pure for the tests
        /// (Weather.md). The season matters only for snow, which replaces rain
        /// while it lasts; clear skies show no icons at all.</summary>
        public static SkyOverlay Describe(Sky sky, Season season)
        {
            var kind = Weather.PrecipitationOf(sky, season);
            var overlay = new SkyOverlay
            {
                Kind = kind,
                Cloud = sky == Sky.Cloudy,
                Bolt = sky == Sky.Lightning
            };
            switch (kind)
            {
                case Precipitation.Rain:
                case Precipitation.Snow:
                    overlay.Count = 1;
                    break;
                case Precipitation.HeavyRain:
                case Precipitation.Blizzard:
                    overlay.Count = 3;
                    break;
                default:
                    overlay.Count = 0;
                    break;
            }
            return overlay;
        }

        void Composite(Season season)
        {
            // Recorded before the art check, so missing art disables the sky once per season
            // instead of being retried every frame.
            builtForSeason = (int)season;
            if (art.Day == null || art.Night == null) { sky.enabled = false; return; }
            if (composite == null)
            {
                composite = new Texture2D(Size, Size, TextureFormat.RGBA32, false)
                {
                    filterMode = FilterMode.Point,
                    wrapMode = TextureWrapMode.Clamp
                };
            }
            // A pack without a twilight disc uses the night disc in its lane.
            var discs = new[] { art.Night, art.Dusk != null ? art.Dusk : art.Night, art.Day };
            var pixels = new Color32[Size * Size];
            float centre = (Size - 1) / 2f;
            var clear = new Color32(0, 0, 0, 0);
            for (int y = 0; y < Size; y++)
            {
                for (int x = 0; x < Size; x++)
                {
                    // Pixels outside the inner ring stay clear, so the disc has
                    // a round edge rather than a square one.
                    float dx = x - centre, dy = y - centre;
                    // At Size 64 the centre is 31.5, so only pixels within 17 of it are filled and
                    // each lane's wedge is cut from a round disc.
                    if (dx * dx + dy * dy > InnerRadius * InnerRadius) { pixels[y * Size + x] = clear; continue; }
                    // Each pixel takes its colour from the disc for the hour it lies over, so the
                    // face shows day, twilight and night wedges for the season's sun.
                    int lane = DiscFor(HourAt(x, y, Size), season);
                    pixels[y * Size + x] = Sample(discs[lane], x, y);
                }
            }
            composite.SetPixels32(pixels);
            composite.Apply(false, false);
            if (compositeSprite == null)
            {
                // The sprite is created once and wraps the same texture, so later seasons only
                // rewrite pixels and Apply.
                compositeSprite = Sprite.Create(composite, new Rect(0, 0, Size, Size), new Vector2(0.5f, 0.5f), 100);
                sky.sprite = compositeSprite;
            }
            sky.enabled = true;
        }

        /// <summary>Reads a disc's own pixels from inside its sheet.</summary>
        static Color32 Sample(Sprite disc, int x, int y)
        {
            var texture = disc.texture;
            // x and y are offsets inside the disc's rect on its sheet, so a disc packed into an
            // atlas reads its own pixels. Reads past the sheet's edge give clear.
            int px = (int)disc.rect.x + x, py = (int)disc.rect.y + y;
            if (px >= texture.width || py >= texture.height) return new Color32(0, 0, 0, 0);
            // GetPixel needs the sheet texture to be readable.
            return texture.GetPixel(px, py);
        }

        // Anchors for three icons at once.
        static readonly Vector2[] Three =
        {
            new Vector2(-14, 6), new Vector2(14, 6), new Vector2(0, -8)
        };

        void Show(SkyOverlay overlay)
        {
            var mark = overlay.Kind == Precipitation.Snow || overlay.Kind == Precipitation.Blizzard ? art.Snow : art.Rain;
            for (int i = 0; i < icons.Length; i++)
            {
                Sprite sprite = null;
                var anchor = Vector2.zero;
                // Any count other than 1 or 3 leaves the rain and snow mark off, so only the cloud
                // or the bolt can show.
                if (overlay.Count == 1 && i == 0)
                {
                    sprite = mark;        // anchor 0,0: where a single icon always was
                }
                else if (overlay.Count == 3)
                {
                    sprite = mark;
                    anchor = Three[i];
                }
                else if (overlay.Count == 0 && overlay.Cloud && i == 0)
                {
                    sprite = art.Cloud;   // a single icon, at the centre
                }
                // The bolt always takes the third slot and overrides whatever that slot would
                // hold. Without bolt art, the slot keeps its rain or snow icon.
                if (overlay.Bolt && i == 2) sprite = art.Bolt != null ? art.Bolt : sprite;
                icons[i].sprite = sprite;
                icons[i].enabled = sprite != null;
                // Every slot gets its anchor reset each frame, so a slot left over from a heavy
                // sky never keeps an offset.
                icons[i].rectTransform.anchoredPosition = anchor;
            }
        }

        static CharacterView LocalCharacter()
        {
            // Returns null outside a session, which makes LateUpdate skip the whole frame.
            if (!NetworkClient.active || NetworkClient.localPlayer == null) return null;
            return NetworkClient.localPlayer.GetComponent<CharacterView>();
        }
    }
}
