using System;
using System.Collections.Generic;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Movement;
using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// The world grid, as a Unity-side component. The rule-side WalkGrid stays
    /// serialisation-free.
    ///
    /// One instance per scene. It is the only place the rule-side grid and
    /// Unity world positions meet.
    /// </summary>
    [AddComponentMenu("SelroVan/World Grid")]
    public class WorldGrid : MonoBehaviour
    {
        /// <summary>
        /// The current scene's grid, or null in a scene with none.
        ///
        /// Set in Awake, which the engine runs only on something enabled.
        /// Cleared by the one that stopped being.
        ///
        /// A second one logs a warning rather than failing, so a stray second is
        /// visible without taking a scene down.
        /// </summary>
        public static WorldGrid Active { get; private set; }
        public WalkGrid Grid
        {
            get
            {
                // Lazy so that callers reaching Grid before this component's Awake still get a
                // built grid.
                if (grid == null)
                {
                    Build();
                }
                return grid;
            }
        }

        private WalkGrid grid;

        private void Awake()
        {
            if (Active != null && Active != this)
            {
                Debug.LogWarning("[SelroVan] A second WorldGrid ('" + name + "') replaced '" + Active.name + "'. Only one is used.");
            }
            // The newest grid wins; the one it replaces keeps running but is no longer reachable
            // through Active.
            Active = this;
            Build();
        }

        private void OnDestroy()
        {
            if (Active == this)
            {
                Active = null;
            }
        }

        [Header("Extent")]
        public int Width = 64;
        public int Height = 64;
        public float CellSize = 1.0f;
        [Tooltip("World position of cell (0,0)'s centre.")]
        public Vector2 Origin = Vector2.zero;

        [Header("Terrain")]
        [Tooltip("Terrain for the whole grid until the .are importer paints real sectors.")]
        public SectorType DefaultSector = SectorType.Grass;
        [Tooltip("Rectangles that cannot be entered. Inclusive of both corners, in cell coordinates.")]
        public BlockedRect[] Walls = Array.Empty<BlockedRect>();
        [Tooltip("Whether characters may move diagonally. Off gives ROM's four compass directions.")]
        public bool AllowDiagonal = true;

        /// <summary>
        /// The loaded areas' maps, painted over the terrain at every build: each room's ground takes
        /// its sector, and its walls and every cell no room covers are blocked.
        /// </summary>
        public readonly List<WorldMap> Areas = new List<WorldMap>();

        private void Build()
        {
            grid = new WalkGrid(Width, Height, CellSize, Origin.x, Origin.y)
            {
                AllowDiagonal = AllowDiagonal,
            };
            // Every cell is reset to walkable first, or to void that cannot be entered when the
            // areas' maps are painted over it; walls are then painted over it.
            grid.Fill(new GridPoint(0, 0), new GridPoint(Width - 1, Height - 1), DefaultSector, blocked: Areas.Count > 0);
            foreach (WorldMap map in Areas)
            {
                Paint(map);
            }
            foreach (BlockedRect wall in Walls)
            {
                // Walls keep DefaultSector and differ only in being blocked. Corners are
                // inclusive, so MinX 2 to MaxX 4 blocks three columns.
                grid.Fill(new GridPoint(wall.MinX, wall.MinY), new GridPoint(wall.MaxX, wall.MaxY), DefaultSector, blocked: true);
            }
        }

        /// <summary>
        /// Paints each room of an area's map where the world placed that room: the map's centre
        /// cell of the room goes on the grid's cell under the room's centre.
        /// </summary>
        private void Paint(WorldMap map)
        {
            foreach (KeyValuePair<int, ValueTuple<int, int>> room in map.RoomOrigins)
            {
                if (!WorldRooms.TryCentreOf(room.Key, out ValueTuple<float, float> centre)
                    || !map.TryCentreOf(room.Key, out ValueTuple<int, int> mapCentre))
                {
                    continue;
                }
                GridPoint at = grid.CellAt(centre.Item1, centre.Item2);
                for (int y = room.Value.Item2; y < room.Value.Item2 + map.RoomSize; y++)
                {
                    for (int x = room.Value.Item1; x < room.Value.Item1 + map.RoomSize; x++)
                    {
                        GridPoint cell = new GridPoint(at.X + x - mapCentre.Item1, at.Y + y - mapCentre.Item2);
                        // Wall cells carry sector -1 on the map and keep DefaultSector here.
                        int sector = map.SectorAt(x, y);
                        grid.Fill(cell, cell, sector < 0 ? DefaultSector : (SectorType)sector, blocked: !map.IsWalkable(x, y));
                    }
                }
            }
        }

        /// <summary>
        /// Builds the grid again from the extent, terrain, walls and areas' maps set here, dropping
        /// every cell painted on it since.
        /// </summary>
        public void Rebuild()
        {
            Build();
        }

        /// <summary>
        /// A world position characters can be spawned at: the cell at the
        /// grid's centre if it is walkable, otherwise the nearest that is.
        /// Logs an error and returns the origin when nothing at all is
        /// walkable, which is a map bug worth seeing rather than guessing at.
        /// </summary>
        public Vector2 FindSpawnPoint()
        {
            // Integer halves: a 64 by 64 grid starts at cell (32,32), the upper-right of the four
            // middle cells.
            GridPoint centre = new GridPoint(Width / 2, Height / 2);
            // Rings grow in Chebyshev distance; Max(Width, Height) rings reach every cell even
            // from an off-centre start, and cells outside the grid are passed to IsBlocked.
            for (int ring = 0; ring < Mathf.Max(Width, Height); ring++)
            {
                for (int dy = -ring; dy <= ring; dy++)
                {
                    for (int dx = -ring; dx <= ring; dx++)
                    {
                        // Only the ring's outline, not its interior, on each pass.
                        if (ring > 0 && Mathf.Abs(dx) != ring && Mathf.Abs(dy) != ring)
                        {
                            continue;
                        }
                        GridPoint point = new GridPoint(centre.X + dx, centre.Y + dy);
                        if (!Grid.IsBlocked(point))
                        {
                            Grid.CellCentre(point, out float x, out float y);
                            return new Vector2(x, y);
                        }
                    }
                }
            }
            Debug.LogError("[SelroVan] The world grid has no walkable cell at all. Spawning at the origin.");
            // Origin is cell (0,0)'s centre, not the grid's centre.
            return Origin;
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.cyan;
            Vector3 extent = new Vector3(Width * CellSize, Height * CellSize, 0f);
            // Origin is a cell centre, so the grid's centre is (Width - 1) / 2 cells from it,
            // while the box still covers whole cells.
            Gizmos.DrawWireCube(new Vector3(Origin.x + (Width - 1) * CellSize * 0.5f, Origin.y + (Height - 1) * CellSize * 0.5f, 0f), extent);

            Gizmos.color = new Color(1f, 0.4f, 0.4f, 0.5f);
            foreach (BlockedRect wall in Walls)
            {
                // The +1 turns inclusive corners into a count of cells.
                Vector3 size = new Vector3((wall.MaxX - wall.MinX + 1) * CellSize, (wall.MaxY - wall.MinY + 1) * CellSize, 0f);
                // The midpoint of the corner cells' centres is the rectangle's centre, since
                // Origin is already a centre.
                Gizmos.DrawWireCube(new Vector3(Origin.x + (wall.MinX + wall.MaxX) * CellSize * 0.5f, Origin.y + (wall.MinY + wall.MaxY) * CellSize * 0.5f, 0f), size);
            }
        }

        /// <summary>
        /// Inclusive cell coordinates of a rectangle. A struct rather than a
        /// nested class so the Inspector shows it inline.
        /// </summary>
        [Serializable]
        public struct BlockedRect
        {
            public int MinX;
            public int MinY;
            public int MaxX;
            public int MaxY;
        }
    }
}
