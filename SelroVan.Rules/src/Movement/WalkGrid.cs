using System;
using System.Collections.Generic;

namespace SelroVan.Rules.Movement
{
    /// <summary>
    /// The ground characters walk on, as a grid of cells, each with a sector and a blocked mark.
    /// Cell (0,0)'s centre sits at the origin, and each cell is <see cref="CellSize"/> world units
    /// across; positive Y is north. A cell outside the grid counts as blocked.
    /// </summary>
    public sealed class WalkGrid
    {
        private readonly bool[] blocked;
        private readonly SectorType[] sectors;

        /// <summary>Cells across.</summary>
        public int Width { get; }
        /// <summary>Cells from south to north.</summary>
        public int Height { get; }
        /// <summary>World units a cell spans.</summary>
        public float CellSize { get; }
        /// <summary>World X of cell (0,0)'s centre.</summary>
        public float OriginX { get; }
        /// <summary>World Y of cell (0,0)'s centre.</summary>
        public float OriginY { get; }

        /// <summary>Whether a step may go diagonally; off gives the four compass directions.</summary>
        public bool AllowDiagonal { get; set; } = true;

        /// <summary>A grid of walkable cells of the default sector.</summary>
        public WalkGrid(int width, int height, float cellSize, float originX, float originY)
        {
            if (width <= 0) throw new ArgumentOutOfRangeException(nameof(width));
            if (height <= 0) throw new ArgumentOutOfRangeException(nameof(height));
            if (cellSize <= 0f) throw new ArgumentOutOfRangeException(nameof(cellSize));

            Width = width;
            Height = height;
            CellSize = cellSize;
            OriginX = originX;
            OriginY = originY;
            blocked = new bool[width * height];
            sectors = new SectorType[width * height];
        }

        /// <summary>The cell a world position falls in; it may lie outside the grid.</summary>
        public GridPoint CellAt(float x, float y)
        {
            // The origin is a cell's centre, so a cell reaches half a cell either side of it.
            return new GridPoint((int)Math.Floor((x - OriginX) / CellSize + 0.5f),
                                 (int)Math.Floor((y - OriginY) / CellSize + 0.5f));
        }

        /// <summary>The world position of a cell's centre.</summary>
        public void CellCentre(GridPoint cell, out float x, out float y)
        {
            x = OriginX + cell.X * CellSize;
            y = OriginY + cell.Y * CellSize;
        }

        /// <summary>Whether a cell lies on the grid.</summary>
        public bool InBounds(GridPoint cell)
        {
            return cell.X >= 0 && cell.Y >= 0 && cell.X < Width && cell.Y < Height;
        }

        /// <summary>Whether a cell cannot be entered; every cell outside the grid cannot.</summary>
        public bool IsBlocked(GridPoint cell)
        {
            return !InBounds(cell) || blocked[Index(cell)];
        }

        /// <summary>Whether the cell under a world position can be stood in.</summary>
        public bool IsWalkable(float x, float y)
        {
            return !IsBlocked(CellAt(x, y));
        }

        /// <summary>Marks one cell blocked or open; a cell outside the grid is ignored.</summary>
        public void SetBlocked(GridPoint cell, bool value)
        {
            if (InBounds(cell)) blocked[Index(cell)] = value;
        }

        /// <summary>A cell's sector; the default sector outside the grid.</summary>
        public SectorType SectorAt(GridPoint cell)
        {
            return InBounds(cell) ? sectors[Index(cell)] : default(SectorType);
        }

        /// <summary>
        /// Sets every cell of the rectangle between two corners, both included, to a sector and a
        /// blocked mark. The part outside the grid is skipped.
        /// </summary>
        public void Fill(GridPoint from, GridPoint to, SectorType sector, bool blocked)
        {
            int minX = Math.Max(0, Math.Min(from.X, to.X));
            int maxX = Math.Min(Width - 1, Math.Max(from.X, to.X));
            int minY = Math.Max(0, Math.Min(from.Y, to.Y));
            int maxY = Math.Min(Height - 1, Math.Max(from.Y, to.Y));
            for (int y = minY; y <= maxY; y++)
            {
                for (int x = minX; x <= maxX; x++)
                {
                    int index = y * Width + x;
                    sectors[index] = sector;
                    this.blocked[index] = blocked;
                }
            }
        }

        /// <summary>
        /// Whether a body of the given radius can stand centred at a world position: every cell
        /// the square around it touches is open.
        /// </summary>
        public bool IsAreaClear(float x, float y, float radius)
        {
            if (radius < 0f) radius = 0f;
            GridPoint low = CellAt(x - radius, y - radius);
            GridPoint high = CellAt(x + radius, y + radius);
            for (int cellY = low.Y; cellY <= high.Y; cellY++)
            {
                for (int cellX = low.X; cellX <= high.X; cellX++)
                {
                    if (IsBlocked(new GridPoint(cellX, cellY))) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Whether the straight line between two world positions crosses only open cells, probed
        /// every quarter of a cell and at both ends.
        /// </summary>
        public bool IsPathClear(float fromX, float fromY, float toX, float toY)
        {
            float dx = toX - fromX;
            float dy = toY - fromY;
            float length = (float)Math.Sqrt(dx * dx + dy * dy);
            int steps = Math.Max(1, (int)Math.Ceiling(length / (CellSize * 0.25f)));
            for (int step = 0; step <= steps; step++)
            {
                float along = (float)step / steps;
                if (!IsWalkable(fromX + dx * along, fromY + dy * along)) return false;
            }
            return true;
        }

        /// <summary>
        /// The open cells one step from a cell, into <paramref name="into"/> (cleared first). A
        /// diagonal is offered only when both cells beside it are open too, so no step cuts a
        /// wall's corner.
        /// </summary>
        public void Neighbours(GridPoint cell, List<GridPoint> into)
        {
            if (into == null) throw new ArgumentNullException(nameof(into));
            into.Clear();

            bool north = TryAdd(new GridPoint(cell.X, cell.Y + 1), into);
            bool east = TryAdd(new GridPoint(cell.X + 1, cell.Y), into);
            bool south = TryAdd(new GridPoint(cell.X, cell.Y - 1), into);
            bool west = TryAdd(new GridPoint(cell.X - 1, cell.Y), into);
            if (!AllowDiagonal) return;

            if (north && east) TryAdd(new GridPoint(cell.X + 1, cell.Y + 1), into);
            if (south && east) TryAdd(new GridPoint(cell.X + 1, cell.Y - 1), into);
            if (south && west) TryAdd(new GridPoint(cell.X - 1, cell.Y - 1), into);
            if (north && west) TryAdd(new GridPoint(cell.X - 1, cell.Y + 1), into);
        }

        private bool TryAdd(GridPoint cell, List<GridPoint> into)
        {
            if (IsBlocked(cell)) return false;
            into.Add(cell);
            return true;
        }

        private int Index(GridPoint cell) => cell.Y * Width + cell.X;
    }
}
