using System.Collections.Generic;
using Mirror;
using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// Fades wall sprites that stand in front of characters, so a character
    /// behind a wall can still be seen. The local player's own reach is deeper
    /// and wider than other characters'.
    /// </summary>
    public sealed class IsoWallFade : MonoBehaviour
    {
        /// <summary>How many rows ahead of another character walls fade.</summary>
        public static int Depth = 6;

        /// <summary>How far to each side of another character walls fade.</summary>
        public static int Half = 2;

        /// <summary>How many rows ahead of the local player walls fade.</summary>
        public static int PlayerDepth = 8;

        /// <summary>How far to each side of the local player walls fade.</summary>
        public static int PlayerHalf = 4;

        public static float FadedAlpha = 0.25f;

        public static float Speed = 6f;

        readonly Dictionary<long, List<SpriteRenderer>> byCell = new Dictionary<long, List<SpriteRenderer>>();
        readonly HashSet<SpriteRenderer> wanted = new HashSet<SpriteRenderer>();
        readonly HashSet<SpriteRenderer> moving = new HashSet<SpriteRenderer>();
        readonly List<SpriteRenderer> scratch = new List<SpriteRenderer>();
        readonly List<long> cells = new List<long>();

        /// <summary>
        /// y is cast to uint so that a negative y cannot sign-extend into the x half. Example:
        /// (1,-1) becomes 0x1_FFFFFFFF.
        /// </summary>
        public static long Key(int x, int y) => ((long)x << 32) ^ (uint)y;

        void OnEnable()
        {
            // With walls off the whole object is deactivated. With only fading off, just this
            // component stops.
            if (!IsoView.WallsEnabled) { gameObject.SetActive(false); return; }
            if (!IsoView.FadeEnabled) { enabled = false; return; }
            Reindex();
        }

        /// <summary>
        /// Call after rebuilding the wall sprites under this. Several walls may
        /// stand on one square, so each square keeps a list.
        /// </summary>
        public void Reindex()
        {
            byCell.Clear();
            // Renderers being faded before a rebuild are dropped, so they stay at whatever alpha
            // they had reached.
            moving.Clear();
            foreach (SpriteRenderer r in GetComponentsInChildren<SpriteRenderer>(true))
            {
                // Anchored above its own square: the square it answers for is
                // the one under its feet.
                Vector3 p = r.transform.position;
                // The wall bias is removed before unprojecting, so the key is the square under the
                // sprite's feet.
                Vector2 feet = IsoView.Unproject(new Vector2(p.x, p.y - IsoView.WallBias));
                long key = Key(Mathf.FloorToInt(feet.x), Mathf.FloorToInt(feet.y));
                List<SpriteRenderer> list;
                if (!byCell.TryGetValue(key, out list))
                    byCell[key] = list = new List<SpriteRenderer>(3);
                list.Add(r);
            }
        }

        /// <summary>
        /// The cells in front of a point: <paramref name="depth"/> rows ahead
        /// and <paramref name="half"/> each way, on the diagonal grid, keeping
        /// only the rows and columns that land on whole squares.
        /// </summary>
        public static void CellsInFront(Vector2 at, int depth, int half, List<long> into)
        {
            // The point is rotated onto the diagonal axes, with fx = x+y and fy = y-x, so that
            // rows run across the screen.
            int fx = Mathf.FloorToInt(at.x) + Mathf.FloorToInt(at.y);
            int fy = Mathf.FloorToInt(at.y) - Mathf.FloorToInt(at.x);
            for (int k = 1; k <= depth; k++)
                for (int off = -half; off <= half; off++)
                {
                    int a = fx - k, b = fy + off;
                    // Odd sums fall between squares and are skipped. Example: at (3,2), fx=5 and
                    // fy=-1. With k=1 and off=-1 this gives a=4 and b=-2, which is square (3,1).
                    if (((a + b) & 1) != 0) continue;
                    into.Add(Key((a - b) / 2, (a + b) / 2));
                }
        }

        void LateUpdate()
        {
            if (!IsoView.Enabled || !NetworkClient.active) return;
            wanted.Clear();

            NetworkIdentity local = NetworkClient.localPlayer;
            // A shared per-frame step. At a Speed of 6, a full fade from 1 down to 0.25 takes
            // about 0.125 s.
            float step = Speed * Time.deltaTime;

            foreach (NetworkIdentity id in NetworkClient.spawned.Values)
            {
                // Only spawned, active character views cast fades.
                if (id == null || !id.TryGetComponent(out CharacterView view) || !view.isActiveAndEnabled)
                    continue;
                bool you = id == local;
                cells.Clear();
                CellsInFront(view.transform.position, you ? PlayerDepth : Depth, you ? PlayerHalf : Half, cells);
                foreach (long k in cells)
                {
                    List<SpriteRenderer> walls;
                    if (!byCell.TryGetValue(k, out walls)) continue;
                    for (int i = 0; i < walls.Count; i++) wanted.Add(walls[i]);
                }
            }

            // Walk everything that is or was fading, so a reindexed-away renderer
            // is forgotten rather than faded forever.
            scratch.Clear();
            // The copy is taken because moving changes inside the loop below.
            scratch.AddRange(moving);
            foreach (SpriteRenderer w in wanted)
                if (!moving.Contains(w)) scratch.Add(w);
            foreach (SpriteRenderer w in scratch)
            {
                // Unity's null check also catches destroyed renderers, which are dropped from
                // tracking here.
                if (w == null) { moving.Remove(w); continue; }
                float target = wanted.Contains(w) ? FadedAlpha : 1f;
                Color c = w.color;
                c.a = Mathf.MoveTowards(c.a, target, step);
                w.color = c;
                // A renderer stops being tracked only once it is fully opaque again.
                if (Mathf.Approximately(c.a, 1f)) moving.Remove(w); else moving.Add(w);
            }
        }
    }
}
