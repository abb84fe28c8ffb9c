// Stand-in for the Unity engine, written from this tree's callers: UnityEngine.Tilemaps. Tiles are
// kept per cell; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Tilemaps
{
    /// <summary>Something that can fill a cell of a tilemap.</summary>
    public abstract class TileBase : ScriptableObject
    {
    }

    /// <summary>A grid of tiles.</summary>
    public sealed class Tilemap : Component
    {
        private readonly Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();

        /// <summary>Puts the tile in the cell; null empties it.</summary>
        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null) tiles.Remove(position);
            else tiles[position] = tile;
        }
    }
}
