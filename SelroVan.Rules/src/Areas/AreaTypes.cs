/*
 * Plain records and enums that area code passes around: a said-and-changed result, cell overrides,
 * placements of decor and items at X and Y cells, a placed area, and stair directions.
 */
using System.Collections.Generic;

namespace SelroVan.Rules.Areas
{
    public struct AreaResult
    {
        public List<string> Said;
        public bool Changed;
    }

    public enum CellOverride
    {
        Default = 0,
        Wall = 1,
        Floor = 2,
    }

    public struct DecorPlacement
    {
        public string ArtKey;
        public int X;
        public int Y;
    }

    public struct ItemPlacement
    {
        public int Vnum;
        public int X;
        public int Y;
    }

    /// <summary>
    /// WorldSeams puts a room at its layout position minus the layout's MinX and MinY, plus X and
    /// Y. So X and Y are the world cell where the layout's minimum corner lands.
    /// </summary>
    public struct PlacedArea
    {
        public AreaFile Area;
        public RoomLayout Layout;
        public int X;
        public int Y;
    }

    public enum Stairway
    {
        None = 0,
        Up = 1,
        Down = 2,
    }
}
