using System.Collections.Generic;
using Mirror;
using UnityEngine;
using SelroVan.Game;
using SelroVan.Rules;
using SelroVan.Rules.Movement;

namespace SelroVan.UI
{
    // Seasonal detail on the outdoor ground: fallen leaves in autumn, snow in
    // winter (with ice on water and drifts against walls), petals in spring,
    // and puddles while it rains. Summer is bare.
    //
    // The marks are deterministic. Every cell is hashed, and a cell carries a
    // mark only when the hash says so, so the scatter stays put as the camera
    // moves.
    //
    // The season, snow cover and sky are the ones the local character knows.
    // The window is the camera view plus a margin, in cells, and it is rebuilt
    // when the window, the season, the cover or the wetness changes. The
    // sprites are pooled and recycled.
    [AddComponentMenu("SelroVan/Season Scatter")]
    public class SeasonScatter : MonoBehaviour
    {
        [Tooltip("Share of outdoor cells that carry a mark in fall and in spring.")]
        public float FallDensity = 0.19f;
        public float SpringDensity = 0.11f;
        [Tooltip("Share of outdoor cells that carry snow at full cover.")]
        public float WinterDensityAtFullCover = 0.85f;
        [Tooltip("Snow cover, 0 to 100, at which water carries ice.")]
        public int IceFromCover = 30;
        [Tooltip("The decor key drawn on water in winter.")]
        public string IceKey = "ice-chunks";
        [Tooltip("Cells past the viewport's edge to fill, so the scatter never ends in view.")]
        public int Margin = 2;
        [Tooltip("Snow cover, 0 to 100, from which drifts bank against walls and trees.")]
        public int DriftFromCover = 60;
        [Tooltip("Share of open cells that carry a puddle while it rains.")]
        public float PuddleDensity = 0.06f;
        [Tooltip("Seconds a puddle outlives the rain, fading over the last third.")]
        public float PuddleLingerSeconds = 120f;

        const float PixelsPerUnit = 32f;

        readonly List<SpriteRenderer> pool = new List<SpriteRenderer>();
        readonly List<SpriteRenderer> puddles = new List<SpriteRenderer>();
        Transform marksRoot;
        Sprite[] leaves;
        Sprite[] snows;
        Sprite[] petals;
        Sprite snow;
        Sprite petalPink;
        Sprite petalWhite;
        Sprite drift;
        Sprite puddle;
        bool resolvedArt;
        /// <summary>
        /// Out of range on purpose so the first live frame never matches and always rebuilds.
        /// </summary>
        Season lastSeason = (Season)(-1);
        int lastCover = -1;
        /// <summary>
        /// Negative until the first rain, so nothing is wet at start.
        /// </summary>
        float wetUntil = -1f;
        GridPoint lastMin, lastMax;
        bool lastLive, lastWet;

        void Awake()
        {
            leaves = new[]
            {
                Leaf(new Color32(214, 120, 40, 255)),
                Leaf(new Color32(180, 60, 30, 255)),
                Leaf(new Color32(226, 170, 50, 255)),
                Leaf(new Color32(140, 80, 30, 255)),
            };
            snow = Blob(new Color32(240, 246, 255, 235));
            petalPink = Petal(new Color32(240, 170, 200, 255));
            petalWhite = Petal(new Color32(250, 250, 240, 255));
            snows = new[] { snow };
            petals = new[] { petalPink, petalWhite };
        }

        // The painted marks are read when they first exist, which need not be the
        // moment the scatter wakes, so the read keeps asking until the library is
        // there. Deterministic either way: the hash does not move.
        void ResolveArt()
        {
            // Stays unresolved while no library exists, and is retried every frame until it does;
            // after that it never runs again.
            if (resolvedArt || DecorArtLibrary.Active == null)
                return;
            resolvedArt = true;
            leaves = Library(leaves, "leaf-1", "leaf-2", "leaf-3", "leaf-4");
            snows = Library(snows, "snow-1", "snow-2");
            petals = Library(petals, "petal-1", "petal-2");
            // Drift and puddle have no coded fallback; while they are null, drifts and puddles are
            // simply never drawn.
            drift = DecorArtLibrary.SpriteFor("drift");
            puddle = DecorArtLibrary.SpriteFor("puddle");
        }

        // The painted marks for these keys, or the coded ones when none is here.
        static Sprite[] Library(Sprite[] fallback, params string[] keys)
        {
            var found = new List<Sprite>();
            foreach (string key in keys)
            {
                var s = DecorArtLibrary.SpriteFor(key);
                if (s != null)
                    found.Add(s);
            }
            // A partial set is used as is, so two painted leaves replace all four coded ones.
            return found.Count > 0 ? found.ToArray() : fallback;
        }

        static Sprite Make(string name, int width, int height, Color32[] pixels)
        {
            var tex = new Texture2D(width, height, TextureFormat.RGBA32, false);
            // Point filtering with clamping keeps the few pixels crisp at 32 per unit.
            tex.filterMode = FilterMode.Point;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.name = name;
            tex.SetPixels32(pixels);
            tex.Apply();
            return Sprite.Create(
                tex, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f),
                PixelsPerUnit);
        }

        // A small 3x2 leaf in one colour.
        static Sprite Leaf(Color32 c)
        {
            var t = new Color32(0, 0, 0, 0);
            // Rows run bottom to top: the bottom row is the two left pixels, the top row the two
            // right ones.
            return Make("Leaf", 3, 2, new[] { c, c, t, t, c, c });
        }

        static Sprite Blob(Color32 c)
        {
            var t = new Color32(0, 0, 0, 0);
            return Make("Snow", 4, 3, new[]
            {
                t, c, c, t,
                c, c, c, c,
                t, c, c, t,
            });
        }

        static Sprite Petal(Color32 c)
        {
            return Make("Petal", 2, 2, new[] { c, c, c, c });
        }

        void LateUpdate()
        {
            Camera cam = Camera.main;
            var view = LocalView();
            WorldGrid world = WorldGrid.Active;
            if (!NetworkClient.active || cam == null || view == null || world == null)
            {
                // Marks are hidden once when the client, camera or character goes away, not every
                // frame.
                if (lastLive)
                    Clear();
                lastLive = false;
                return;
            }

            float halfWidth = cam.orthographicSize * cam.aspect;
            float halfHeight = cam.orthographicSize;
            Vector2 a, b;
            IsoView.ViewBounds(cam.transform.position, halfWidth, halfHeight, out a, out b);
            GridPoint min = world.Grid.CellAt(a.x, a.y);
            GridPoint max = world.Grid.CellAt(b.x, b.y);
            // With Margin 2, a view of cells 10..20 fills 8..22, so marks already stand past the
            // edge as the camera moves.
            min = new GridPoint(min.X - Margin, min.Y - Margin);
            max = new GridPoint(max.X + Margin, max.Y + Margin);

            Season season = WorldCalendar.SeasonOf(view.KnownMonth);
            int cover = view.KnownSnowCover;
            ResolveArt();
            Precipitation fall = Weather.PrecipitationOf(view.KnownSky, season);
            bool raining = fall == Precipitation.Rain || fall == Precipitation.HeavyRain;
            // Every rainy frame pushes the deadline out, so the puddles linger counting from the
            // last rainy frame.
            if (raining)
                wetUntil = Time.time + PuddleLingerSeconds;
            // Without a puddle sprite nothing is ever wet, which keeps a change in wetness from
            // causing needless rebuilds.
            bool wet = puddle != null && Time.time < wetUntil;
            // Runs before the early return so fading continues while the window stays put.
            FadePuddles(raining);

            if (lastLive && min.X == lastMin.X && min.Y == lastMin.Y
                && max.X == lastMax.X && max.Y == lastMax.Y
                && season == lastSeason && cover == lastCover
                && wet == lastWet)
                return;

            lastLive = true;
            lastMin = min;
            lastMax = max;
            lastSeason = season;
            lastCover = cover;
            lastWet = wet;
            Rebuild(world, min, max, season, cover, wet);
        }

        // Puddles drain rather than blink out: they outlive the rain and fade
        // over their last third. Setting the existing renderers' colour runs
        // every frame, but the set of puddles changes only with the rebuild.
        void FadePuddles(bool raining)
        {
            if (puddles.Count == 0)
                return;
            // The fade spans the last third: with 120 seconds, alpha is 1 until 40 seconds remain,
            // then falls to 0. The floor of 1 second keeps a zero linger from dividing by zero.
            float alpha = raining ? 1f
                : Mathf.Clamp01((wetUntil - Time.time)
                                / Mathf.Max(1f, PuddleLingerSeconds / 3f));
            Color tint = new Color(1f, 1f, 1f, alpha);
            foreach (SpriteRenderer renderer in puddles)
                renderer.color = tint;
        }

        void Rebuild(WorldGrid world, GridPoint min, GridPoint max,
                     Season season, int cover, bool wet)
        {
            int used = 0;
            // Puddle renderers are collected afresh; the pool slots they used may now hold other
            // marks.
            puddles.Clear();

            // Drifts bank against whatever stands in the open: winter only,
            // and only once the cover has climbed past the threshold.
            bool drifting = season == Season.Winter
                            && cover >= DriftFromCover
                            && drift != null;
            // Winter density scales with cover: at 50 cover and 0.85, about 0.425 of the cells
            // carry snow. Summer is 0, so it stays bare.
            float fillDensity = season == Season.Fall ? FallDensity
                                : season == Season.Spring ? SpringDensity
                                : season == Season.Winter
                                    ? WinterDensityAtFullCover * cover / 100f
                                    : 0f;
            Sprite iceMark = season == Season.Winter && cover >= IceFromCover
                ? DecorArtLibrary.SpriteFor(IceKey)
                : null;
            // With nothing to draw, the scan is skipped and every pool entry is hidden below.
            if (fillDensity > 0f || iceMark != null || wet || drifting)
            {
                for (int y = min.Y; y <= max.Y; y++)
                {
                    for (int x = min.X; x <= max.X; x++)
                    {
                        var cell = new GridPoint(x, y);
                        if (!world.Grid.InBounds(cell) || world.Grid.IsBlocked(cell))
                            continue;
                        SectorType sector = world.Grid.SectorAt(cell);
                        // The season salts the hash, so each season places its marks in different
                        // cells.
                        uint hash = Hash(x, y, (int)season);

                        if (IsWater(sector))
                        {
                            // A third of the water cells carry ice.
                            if (iceMark != null && hash % 3u == 0u)
                                Place(ref used, iceMark, world, cell, hash, Color.white, 0.15f);
                            continue;
                        }
                        if (!IsOpenGround(sector))
                            continue;

                        if (wet)
                        {
                            // A fixed salt keeps puddles in the same cells whatever the season.
                            uint splash = Hash(x, y, 99);
                            float rolled = (splash & 0xFFFFu) / 65535f;
                            if (rolled < PuddleDensity)
                            {
                                Place(ref used, puddle, world, cell, splash, Color.white, 0.3f);
                                // Place has just used slot used - 1, so that renderer is the
                                // puddle to fade.
                                puddles.Add(pool[used - 1]);
                            }
                        }

                        // A third of the cells beside something solid carry a
                        // drift, which keeps the bank against the wall instead
                        // of dusting the whole clearing.
                        if (drifting && (hash >> 4) % 3u == 0u
                            && BesideSomething(world, cell))
                        {
                            Place(ref used, drift, world, cell, hash, Color.white, 0.2f);
                        }

                        // The low 16 bits make a share from 0 to 1 to compare with the density.
                        if (fillDensity <= 0f
                            || (hash & 0xFFFFu) / 65535f >= fillDensity)
                            continue;

                        // A cell that carries a mark carries one to three of
                        // them, each at its own place and shade, so a patch
                        // reads as drifts and scatterings rather than one tint.
                        int clusterSize = 1 + (int)((hash >> 16) % 3u);
                        for (int i = 0; i < clusterSize; i++)
                        {
                            // Each mark in a cluster gets its own hash, so it lands at its own
                            // offset and picks its own sprite.
                            uint mark = Hash(x, y, (int)season * 7 + i + 1);
                            Sprite sprite = season == Season.Fall ? leaves[mark % leaves.Length]
                                            : season == Season.Winter ? snows[mark % snows.Length]
                                            : petals[mark % petals.Length];
                            Place(ref used, sprite, world, cell, mark, Color.white, 0.42f);
                        }
                    }
                }
            }

            // Unused pool entries are hidden, not destroyed, so they can be reused on the next
            // rebuild.
            for (int i = used; i < pool.Count; i++)
            {
                if (pool[i].gameObject.activeSelf)
                    pool[i].gameObject.SetActive(false);
            }
        }

        void Place(ref int used, Sprite sprite, WorldGrid world, GridPoint cell,
                   uint hash, Color colour, float jitter)
        {
            SpriteRenderer renderer = used < pool.Count ? pool[used] : Spawn();
            used++;
            // Bits 8–15 and 20–27 give two offsets, each within plus or minus jitter of the cell
            // centre.
            float u = ((hash >> 8) & 0xFFu) / 255f;
            float v = ((hash >> 20) & 0xFFu) / 255f;
            float x, y;
            world.Grid.CellCentre(cell, out x, out y);
            // Snapping to the pixel grid keeps the tiny sprites from shimmering as the camera
            // moves.
            renderer.transform.position = IsoView.VisualSnapped(new Vector3(
                x + (u - 0.5f) * 2f * jitter,
                y + (v - 0.5f) * 2f * jitter, 0f), PixelsPerUnit);
            renderer.sprite = sprite;
            renderer.color = colour;
            if (!renderer.gameObject.activeSelf)
                renderer.gameObject.SetActive(true);
        }

        SpriteRenderer Spawn()
        {
            var go = new GameObject("Mark");
            go.transform.SetParent(SectorScatter.MarksRoot(ref marksRoot, "Season Marks"), false);
            var r = go.AddComponent<SpriteRenderer>();
            // Drawn behind sprites at order 0 in the same layer.
            r.sortingOrder = -1;
            pool.Add(r);
            return r;
        }

        void Clear()
        {
            foreach (SpriteRenderer r in pool)
            {
                if (r.gameObject.activeSelf)
                    r.gameObject.SetActive(false);
            }
        }

        // Whether a wall or a tree stands on one of the four sides: the drift
        // banks on that side, and an open clearing stays bare.
        static bool BesideSomething(WorldGrid world, GridPoint cell)
        {
            return Blocked(world, cell.X + 1, cell.Y) || Blocked(world, cell.X - 1, cell.Y)
                   || Blocked(world, cell.X, cell.Y + 1) || Blocked(world, cell.X, cell.Y - 1);
        }

        static bool Blocked(WorldGrid world, int x, int y)
        {
            var p = new GridPoint(x, y);
            // Cells off the grid count as open, so the map edge does not bank drifts.
            return world.Grid.InBounds(p) && world.Grid.IsBlocked(p);
        }

        // The water cells, which take ice in winter.
        static bool IsWater(SectorType sector)
        {
            return sector == SectorType.WaterShallow || sector == SectorType.WaterDeep;
        }

        // Cells that are part of the open land; every other sector stays bare.
        static bool IsOpenGround(SectorType sector)
        {
            switch (sector)
            {
                case SectorType.Grass:
                case SectorType.Forest:
                case SectorType.Path:
                case SectorType.OldPath:
                case SectorType.Bridge:
                case SectorType.CampGround:
                case SectorType.Field:
                case SectorType.Orchard:
                case SectorType.Garden:
                    return true;
                default:
                    return false;
            }
        }

        // FNV-1a over the cell and the salt, then a final mix so that
        // neighbouring cells do not line up.
        static uint Hash(int x, int y, int salt)
        {
            unchecked
            {
                // The FNV-1a offset basis and prime; unchecked lets the multiplies wrap.
                int h = (int)2166136261;
                h = (h ^ x) * 16777619;
                h = (h ^ y) * 16777619;
                h = (h ^ salt) * 16777619;
                // The extra mix spreads the bits, since plain FNV leaves neighbouring cells with
                // similar low bits.
                h = (h ^ (int)((uint)h >> 13)) * 0x5bd1e995;
                h = h ^ (int)((uint)h >> 15);
                return (uint)h;
            }
        }

        static CharacterView LocalView()
        {
            // Null here makes the scatter clear itself and wait.
            if (!NetworkClient.active || NetworkClient.localPlayer == null)
                return null;
            return NetworkClient.localPlayer.GetComponent<CharacterView>();
        }
    }
}
