using System.Collections.Generic;
using SelroVan.Game;
using SelroVan.Rules;
using Mirror;
using UnityEngine;

namespace SelroVan.UI
{
    /// <summary>
    /// Rain and snow falling across the camera's view, and shown to the local player alone.
    ///
    /// <para>What they see is what they know: the <c>KnownOutdoors</c> / <c>KnownSky</c> /
    /// <c>KnownMonth</c> of their own character. The sky and the month's season decide what
    /// falls; indoors, nothing does.</para>
    ///
    /// <para>Drops live in a box this script keeps centred on <c>Camera.main</c>, so whatever
    /// is in the box is always where this player is looking.</para>
    /// </summary>
    [AddComponentMenu("SelroVan/Weather Layer")]
    public class WeatherLayer : MonoBehaviour
    {
        const float PixelsPerUnit = 32f;

        [Tooltip("Drops on screen in light rain and light snow.")]
        public int RainCount = 140;
        public int SnowCount = 90;

        [Tooltip("Multiplier for heavy rain and a blizzard.")]
        public float StormMultiplier = 2.2f;

        [Tooltip("Units per second. Rain falls fast and a little sideways; snow drifts.")]
        public Vector2 RainVelocity = new Vector2(-1.5f, -16f);
        public Vector2 SnowVelocity = new Vector2(0f, -2.4f);
        [Tooltip("How far a snowflake wanders sideways, in units, and how fast.")]
        public float SnowDrift = 0.6f;
        public float SnowDriftHz = 0.4f;

        [Tooltip("Seconds for the population to ramp up on a change of sky, or down under a roof.")]
        public float RampSeconds = 1.5f;

        [Tooltip("How far past the viewport's edge the box extends, in units.")]
        public float Margin = 2f;

        // Tints for the rain streaks and the snowflakes.
        public Color RainColour = new Color(0.80f, 0.88f, 1f, 0.85f);
        public Color SnowColour = new Color(1f, 1f, 1f, 0.92f);

        sealed class Drop
        {
            public GameObject Root;
            public SpriteRenderer Renderer;

            // In world units, relative to the camera: x across, y up. This is where the drop
            // is; its place on screen is this plus the camera's own place.
            public Vector2 Offset;
            public float Phase;
            public int Variant;
        }

        readonly List<Drop> drops = new List<Drop>();

        [Tooltip("Splashes started per second, per drop on screen, while it rains.")]
        public float SplashesPerSecondPerDrop = 0.05f;
        [Tooltip("How long one splash plays its four frames.")]
        public float SplashSeconds = 0.32f;

        sealed class Splash
        {
            public GameObject Root;
            public SpriteRenderer Renderer;
            public float StartedAt;
        }

        readonly List<Splash> splashes = new List<Splash>();

        Sprite rainSprite;
        Sprite snowSprite;

        // The library's flakes, and the splash's four frames. Until they are read (or where
        // there is no library) the built streak and square stand in.
        Sprite[] flakes;
        Sprite[] splashFrames;
        bool resolvedArt;

        float splashDebt;

        // How many drops are showing, ramping toward what should be.
        float population;

        Precipitation falling;
        Transform splashHolder;

        void Awake()
        {
            // Whatever answers before the library has been read: a streak and a small square.
            rainSprite = Build("Rain", 1, 6, RainColour);
            snowSprite = Build("Snow", 2, 2, SnowColour);
            flakes = new[] { snowSprite };
        }

        void ResolveArt()
        {
            // The art is read at most once, and only after a library is active. Until then the
            // built sprites are used.
            if (resolvedArt || DecorArtLibrary.Active == null)
                return;
            resolvedArt = true;

            var read = new List<Sprite>();
            foreach (string id in new[] { "flake-1", "flake-2", "flake-3" })
            {
                var sprite = DecorArtLibrary.SpriteFor(id);
                if (sprite != null)
                    read.Add(sprite);
            }
            // When the library has none of the flake ids, the built square stays as the only
            // flake.
            if (read.Count > 0)
                flakes = read.ToArray();

            read.Clear();
            foreach (string id in new[] { "splash-1", "splash-2", "splash-3", "splash-4" })
            {
                var sprite = DecorArtLibrary.SpriteFor(id);
                if (sprite != null)
                    read.Add(sprite);
            }
            if (read.Count > 0)
                splashFrames = read.ToArray();

            // Dress the existing drops again with the art now the library has been read.
            foreach (var drop in drops)
                Dress(drop);
        }

        /// <summary>
        /// A plain-white sprite, tinted by the renderer: tinting white multiplies by nothing
        /// and the colour comes straight through.
        /// </summary>
        static Sprite Build(string name, int width, int height, Color colour)
        {
            var texture = new Texture2D(width, height, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Clamp,
                name = name
            };
            // The pixels are pure white, so the renderer's colour alone decides the tint.
            var pixels = new Color[width * height];
            for (int p = 0; p < pixels.Length; p++)
                pixels[p] = Color.white;
            texture.SetPixels(pixels);
            texture.Apply();

            var sprite = Sprite.Create(texture, new Rect(0, 0, width, height),
                new Vector2(0.5f, 0.5f), PixelsPerUnit);
            sprite.name = name;
            return sprite;
        }

        void LateUpdate()
        {
            var camera = Camera.main;
            var view = LocalView();
            // The weather is known only when there is a client, a main camera and a local
            // character. Otherwise nothing is wanted and the drops ramp out.
            bool known = NetworkClient.active && camera != null && view != null;

            var front = known ? Weather.PrecipitationOf(
                view.KnownSky, WorldCalendar.SeasonOf(view.KnownMonth)) : Precipitation.None;

            var wanted = known && view.KnownOutdoors ? Wanted(front) : 0;

            // Under a roof, or when the sky clears, falling keeps its last kind, so drops fading
            // out keep their look until they are gone.
            if (front != Precipitation.None && front != falling)
            {
                falling = front;
                foreach (var drop in drops)
                    Dress(drop);
            }

            // Each frame the population moves toward the wanted count at the largest storm's full
            // size divided by RampSeconds. With 140 rain drops, 90 snowflakes and a multiplier of
            // 2.2, that is 308 / 1.5, about 205 drops a second. A change of sky therefore takes no
            // more than RampSeconds, and zero or less jumps straight to the wanted count.
            population = RampSeconds > 0f
                ? Mathf.MoveTowards(population, wanted,
                    Mathf.Max(RainCount, SnowCount) * StormMultiplier * Time.deltaTime / RampSeconds)
                : wanted;
            int count = Mathf.RoundToInt(population);

            if (known)
            {
                ResolveArt();
                bool raining = known && view.KnownOutdoors
                    && (front == Precipitation.Rain || front == Precipitation.HeavyRain);
                // The splash box has no Margin, because splashes start only inside the visible
                // viewport.
                Splashes(camera, count, raining,
                    camera.orthographicSize * camera.aspect, camera.orthographicSize);
            }

            // When count rounds to zero, every drop is hidden but kept for reuse. The box still
            // follows the camera whenever the weather is known.
            if (count == 0 || camera == null)
            {
                for (int d = 0; d < drops.Count; d++)
                    if (drops[d].Root.activeSelf)
                        drops[d].Root.SetActive(false);

                if (!known) return;
                transform.position = new Vector3(camera.transform.position.x,
                    camera.transform.position.y, 0f);
                return;
            }

            float halfWidth = camera.orthographicSize * camera.aspect + Margin;
            float halfHeight = camera.orthographicSize + Margin;

            // Drops are made as the population first reaches them and then kept.
            while (drops.Count < count)
                drops.Add(Spawn(halfWidth, halfHeight));

            transform.position = new Vector3(camera.transform.position.x,
                camera.transform.position.y, 0f);

            // The snow kinds sit after the rain kinds in Precipitation. Any kind from Snow up
            // counts as snow, so adding a kind to the enum changes this test.
            bool snow = falling >= Precipitation.Snow;
            var velocity = snow ? SnowVelocity : RainVelocity;
            float dt = Time.deltaTime;

            for (int d = 0; d < drops.Count; d++)
            {
                var drop = drops[d];
                bool show = d < count;
                if (drop.Root.activeSelf != show)
                    drop.Root.SetActive(show);
                if (!show) continue;

                drop.Offset += velocity * dt;
                // The sideways wander is its own wave, added to the drop's place and not to
                // its velocity, so the fall itself stays straight and the eye takes the drift.
                float x = drop.Offset.x;
                if (snow)
                    x += Mathf.Sin(Time.time * SnowDriftHz * 6.2832f + drop.Phase) * SnowDrift;

                // A drop that falls below the box comes back at the top at a new random x. Without
                // the new x, every drop would keep to the column it spawned in.
                if (drop.Offset.y < -halfHeight)
                {
                    drop.Offset.y = halfHeight;
                    drop.Offset.x = Random.Range(-halfWidth, halfWidth);
                    x = drop.Offset.x;
                }
                // The wrap uses x with the drift included, so a flake drifting past an edge
                // reappears on the far side. Offset and x shift together so the wave carries on
                // where it was.
                if (x < -halfWidth)
                {
                    drop.Offset.x += halfWidth * 2f;
                    x += halfWidth * 2f;
                }
                else if (x > halfWidth)
                {
                    drop.Offset.x -= halfWidth * 2f;
                    x -= halfWidth * 2f;
                }

                // Snapped to the pixel grid of the pixel-art world the drops fall across.
                drop.Root.transform.localPosition = new Vector3(
                    Mathf.Round(x * PixelsPerUnit) / PixelsPerUnit,
                    Mathf.Round(drop.Offset.y * PixelsPerUnit) / PixelsPerUnit,
                    0f);
            }
        }

        int Wanted(Precipitation now)
        {
            switch (now)
            {
                case Precipitation.Rain: return RainCount;
                // Storm counts are rounded: 140 × 2.2 gives 308, and 90 × 2.2 gives 198.
                case Precipitation.HeavyRain: return Mathf.RoundToInt(RainCount * StormMultiplier);
                case Precipitation.Snow: return SnowCount;
                case Precipitation.Blizzard: return Mathf.RoundToInt(SnowCount * StormMultiplier);
                default: return 0;
            }
        }

        /// <summary>The splashes' home, made once, at the scene's root.</summary>
        Transform SplashHolder()
        {
            if (splashHolder == null)
                splashHolder = new GameObject("Splashes").transform;
            return splashHolder;
        }

        /// <summary>
        /// Plays the running splashes' frames and, while it rains, starts new ones at random
        /// points in view. A point on a blocked or out-of-bounds cell gets no splash; with no
        /// grid to ask, every point does.
        /// </summary>
        void Splashes(Camera camera, int active, bool raining, float halfWidth, float halfHeight)
        {
            float now = Time.time;
            for (int l = splashes.Count - 1; l >= 0; l--)
            {
                var splash = splashes[l];
                if (!splash.Root.activeSelf)
                    continue;
                float age = now - splash.StartedAt;
                // Splashes still playing are finished off even after the rain stops. Without
                // frames they are hidden at once.
                if (age >= SplashSeconds || splashFrames == null)
                {
                    splash.Root.SetActive(false);
                    continue;
                }
                // The frame index is capped at the last frame, because rounding near the end of
                // SplashSeconds can reach Length.
                int frame = Mathf.Min(splashFrames.Length - 1,
                    (int)(age / SplashSeconds * splashFrames.Length));
                splash.Renderer.sprite = splashFrames[frame];
            }

            if (!raining || active == 0 || splashFrames == null)
            {
                // Clearing the debt here stops a backlog of splashes from firing all at once when
                // rain starts again.
                splashDebt = 0f;
                return;
            }

            // The debt builds up fractional splashes between frames. At 140 drops, 0.05 and 60 fps
            // it gains about 0.12 a frame, which is a little under one splash every eight frames,
            // and whole splashes are paid out below.
            splashDebt += active * SplashesPerSecondPerDrop * Time.deltaTime;

            var grid = WorldGrid.Active;
            var at = camera.transform.position;
            while (splashDebt >= 1f)
            {
                // A point on blocked ground or outside the grid still spends its debt, so cover
                // makes splashes sparser rather than bunching them onto open cells.
                splashDebt -= 1f;

                float x = at.x + Random.Range(-halfWidth, halfWidth);
                float y = at.y + Random.Range(-halfHeight, halfHeight);

                // In the isometric view a screen point is turned back into ground coordinates
                // before the grid is asked about it.
                var ground = IsoView.Enabled ? IsoView.Unproject(new Vector2(x, y)) : new Vector2(x, y);

                // Open ground only: no splash outside the grid or on a blocked cell.
                if (grid != null)
                {
                    var cell = grid.Grid.CellAt(ground.x, ground.y);
                    if (!grid.Grid.InBounds(cell) || grid.Grid.IsBlocked(cell))
                        continue;
                }

                var splash = TakeSplash();
                splash.StartedAt = now;
                splash.Renderer.sprite = splashFrames[0];
                // Splashes are placed in world space under their own holder at the scene root, not
                // under this moving box, so they stay where they landed while the camera moves.
                splash.Root.transform.position = new Vector3(
                    Mathf.Round(x * PixelsPerUnit) / PixelsPerUnit,
                    Mathf.Round(y * PixelsPerUnit) / PixelsPerUnit, 0f);
                splash.Root.SetActive(true);
            }
        }

        Splash TakeSplash()
        {
            // Splashes are pooled: a finished, inactive one is reused before a new one is made.
            foreach (var splash in splashes)
                if (!splash.Root.activeSelf)
                    return splash;

            var root = new GameObject("Splash");
            root.transform.SetParent(SplashHolder(), true);
            var renderer = root.AddComponent<SpriteRenderer>();
            // The sorting order of -1 draws splashes beneath the drops, which use 150.
            renderer.sortingOrder = -1;
            renderer.color = RainColour;
            var made = new Splash { Root = root, Renderer = renderer };
            splashes.Add(made);
            return made;
        }

        Drop Spawn(float halfWidth, float halfHeight)
        {
            var root = new GameObject("Drop");
            root.transform.SetParent(transform, false);
            var renderer = root.AddComponent<SpriteRenderer>();
            renderer.sortingOrder = 150;

            var drop = new Drop
            {
                Root = root,
                Renderer = renderer,
                Offset = new Vector2(Random.Range(-halfWidth, halfWidth),
                    Random.Range(-halfHeight, halfHeight)),
                Phase = Random.Range(0f, 6.2832f),
                Variant = Random.Range(0, 1000)
            };
            Dress(drop);

            // New drops start hidden, and the LateUpdate loop shows those below count.
            root.SetActive(false);
            return drop;
        }

        void Dress(Drop drop)
        {
            bool snow = falling >= Precipitation.Snow;
            // Variant is fixed when the drop spawns, so a flake keeps the same art across
            // redresses as long as the flake count does not change.
            drop.Renderer.sprite = snow ? flakes[drop.Variant % flakes.Length] : rainSprite;
            drop.Renderer.color = snow ? SnowColour : RainColour;
        }

        static CharacterView LocalView()
        {
            return NetworkClient.active && NetworkClient.localPlayer != null
                ? NetworkClient.localPlayer.GetComponent<CharacterView>()
                : null;
        }
    }
}
