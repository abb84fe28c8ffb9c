using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace SelroVan.Game
{
    /// <summary>
    /// Tile art, resolved in the scene and not in code.
    ///
    /// Keys name the tiles — SECTOR_* for the terrain kinds, &lt;set&gt;_&lt;nw&gt;&lt;ne&gt;&lt;sw&gt;&lt;se&gt;
    /// for the corners — and this component maps each key to its tile. A null answer means the
    /// tile is unknown or no library has been placed.
    /// </summary>
    [AddComponentMenu("SelroVan/Tile Library")]
    public class TileLibrary : MonoBehaviour
    {
        public Tilemap Ground;

        public static TileLibrary Active { get; private set; }

        [SerializeField] private Entry[] entries = System.Array.Empty<Entry>();

        /// <summary>Replaces the key-to-tile table; null leaves it empty.</summary>
        public void SetTiles(Entry[] tiles) => entries = tiles ?? System.Array.Empty<Entry>();

        /// <summary>The key-to-tile table as it stands.</summary>
        public IReadOnlyList<Entry> All => entries;

        [SerializeField] private SetForSector[] sets = System.Array.Empty<SetForSector>();

        /// <summary>Replaces the table of which set each sector is drawn with; null leaves it empty.</summary>
        public void SetSectorSets(SetForSector[] table) => sets = table ?? System.Array.Empty<SetForSector>();

        /// <summary>Which set each sector means.</summary>
        public IReadOnlyList<SetForSector> AllSets => sets;

        /// <summary>The set a room's sector is drawn with. A sector without a row falls back to
        /// the row for sector 0, and to "" when there is none.</summary>
        public static string SetFor(int sector)
        {
            // With no library every sector maps to "", so every KeyFor result starts with "_".
            if (Active == null) return "";
            var fallback = "";
            foreach (var row in Active.sets)
            {
                // An exact row wins as soon as it is met, even after a sector-0 row; if several
                // rows share sector 0, the last one is the fallback.
                if (row.sector == sector) return row.set;
                if (row.sector == 0) fallback = row.set;
            }
            return fallback;
        }

        private void Awake() => Active = this;

        private void OnDestroy()
        {
            if (Active == this) Active = null;
        }

        /// <summary>
        /// Case-sensitive, unlike the status and weapon tables; a key present with a null tile also
        /// yields null, which Knows tells apart.
        /// </summary>
        public static TileBase For(string key)
        {
            if (Active == null || string.IsNullOrEmpty(key)) return null;
            foreach (var entry in Active.entries)
                if (entry.key == key) return entry.tile;
            return null;
        }

        /// <summary>Whether the scene's table holds the key at all, whatever tile it maps to.</summary>
        public static bool Knows(string key)
        {
            if (Active == null || string.IsNullOrEmpty(key)) return false;
            foreach (var entry in Active.entries)
                if (entry.key == key) return true;
            return false;
        }

        /// <summary>The corner tile key for a set: the set name followed by one digit per corner.</summary>
        public static string KeyFor(string set, bool nw, bool ne, bool sw, bool se)
        {
            // Corner order is nw, ne, sw, se: "grass" with only the north corners set gives
            // "grass_1100".
            return $"{set}_{(nw ? 1 : 0)}{(ne ? 1 : 0)}{(sw ? 1 : 0)}{(se ? 1 : 0)}";
        }

        [Serializable]
        public struct Entry
        {
            public string key;
            public TileBase tile;
        }

        /// <summary>One tileset per sector.</summary>
        [Serializable]
        public struct SetForSector
        {
            public int sector;
            public string set;
        }
    }
}
