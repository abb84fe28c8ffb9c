using System.Collections.Generic;
using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// Activates chunk roots by which squares they reach on screen.
    ///
    /// A square chunk is not a square on screen: it projects to a lozenge, so
    /// each chunk is culled against the screen rectangle that bounds its
    /// projected corners, widened by a margin and raised by the height of the
    /// wall pieces standing on it.
    /// </summary>
    public sealed class IsoWallChunks : MonoBehaviour
    {
        /// <summary>
        /// Chunk size in squares. It must match the size used when the "Chunk cx cy" roots were
        /// built.
        /// </summary>
        public const int Chunk = 16;

        /// <summary>How far a wall piece rises above its square on screen.</summary>
        public const float PieceHeight = 3f;

        /// <summary>Slack around a chunk's projected rectangle.</summary>
        public const float Margin = 1.5f;

        public static string NameOf(int cx, int cy)
        {
            return string.Format("Chunk {0} {1}", cx, cy);
        }

        public static bool TryParse(string name, out int cx, out int cy)
        {
            cx = cy = 0;
            string[] parts = name.Split(' ');
            // Only names in NameOf's exact form are recognised. Other children are ignored by
            // Reindex.
            return parts.Length == 3 && parts[0] == "Chunk"
                && int.TryParse(parts[1], out cx) && int.TryParse(parts[2], out cy);
        }

        /// <summary>
        /// The drawn stretch of a chunk's walls: the bounding rectangle of its
        /// projected corners, widened by <see cref="Margin"/> and raised by the
        /// wall pieces' height.
        /// </summary>
        public static Rect BoxOf(int cx, int cy)
        {
            int minX = cx * Chunk;
            int minY = cy * Chunk;
            int maxX = minX + Chunk;
            int maxY = minY + Chunk;
            // The projected corners of chunk (0,0) are (0,0), (12,6), (-12,6) and (0,12).
            Vector2 a = new Vector2(float.MaxValue, float.MaxValue);
            Vector2 b = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector2 corner in new[] {
                new Vector2(minX, minY), new Vector2(maxX, minY),
                new Vector2(minX, maxY), new Vector2(maxX, maxY) })
            {
                Vector2 p = IsoView.Project(corner);
                a = Vector2.Min(a, p);
                b = Vector2.Max(b, p);
            }
            // Only the top edge is raised, because walls rise upward on screen. Chunk (0,0) gives
            // x from -13.5 to 13.5 and y from -1.5 to 15.2.
            return Rect.MinMaxRect(a.x - Margin, a.y - Margin, b.x + Margin,
                b.y + PieceHeight + IsoView.WallBias);
        }

        void OnEnable()
        {
            Reindex();
        }

        /// <summary>Call after rebuilding the wall sprites under this.</summary>
        public void Reindex()
        {
            chunks.Clear();
            for (int i = 0; i < transform.childCount; i++)
            {
                GameObject child = transform.GetChild(i).gameObject;
                int cx, cy;
                if (TryParse(child.name, out cx, out cy))
                    chunks.Add(new Entry { Root = child, Box = BoxOf(cx, cy), Active = child.activeSelf });
            }
        }

        void LateUpdate()
        {
            Camera cam = Camera.main;
            if (cam == null || !IsoView.Enabled) return;
            float halfH = cam.orthographicSize;
            float halfW = halfH * cam.aspect;
            Vector3 p = cam.transform.position;
            // The camera's position is already in drawn space, which is the same space BoxOf's
            // rectangles are in.
            Rect view = Rect.MinMaxRect(p.x - halfW, p.y - halfH, p.x + halfW, p.y + halfH);
            for (int i = 0; i < chunks.Count; i++)
            {
                Entry e = chunks[i];
                bool want = e.Box.Overlaps(view);
                if (want != e.Active)
                {
                    // SetActive is called only on a change, not every frame.
                    e.Root.SetActive(want);
                    e.Active = want;
                    // Entry is a struct, so the updated copy must be written back or the change is
                    // lost.
                    chunks[i] = e;
                }
            }
        }

        struct Entry
        {
            public GameObject Root;
            public Rect Box;
            public bool Active;
        }

        readonly List<Entry> chunks = new List<Entry>();
    }
}
