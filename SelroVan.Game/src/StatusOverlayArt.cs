using System;
using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// Art for a character's bad state, in the scene.
    ///
    /// The same shape as TileLibrary: a sprite per key, resolved by a scene component at the
    /// time it is asked for.
    /// </summary>
    [AddComponentMenu("SelroVan/Status Overlay Art")]
    public class StatusOverlayArt : MonoBehaviour
    {
        public static StatusOverlayArt Active { get; private set; }

        /// <summary>
        /// A null table, whether serialized or set here, means every lookup returns null.
        /// </summary>
        [SerializeField] private Entry[] entries = System.Array.Empty<Entry>();

        /// <summary>Replaces the table; null leaves it empty.</summary>
        public void SetArt(Entry[] art) => entries = art ?? System.Array.Empty<Entry>();

        [Serializable]
        public struct Entry
        {
            public string key;
            public Sprite sprite;
        }

        /// <summary>
        /// The last instance to wake wins; OnDestroy clears it only if it is still the one
        /// registered.
        /// </summary>
        private void Awake() => Active = this;

        private void OnDestroy()
        {
            if (Active == this) Active = null;
        }

        /// <summary>
        /// Case-insensitive, first match wins; unknown or empty keys and a missing component give
        /// null.
        /// </summary>
        public static Sprite For(string key)
        {
            if (Active == null || string.IsNullOrEmpty(key) || Active.entries == null) return null;
            foreach (var entry in Active.entries)
                if (string.Equals(entry.key, key, StringComparison.OrdinalIgnoreCase))
                    return entry.sprite;
            return null;
        }
    }
}
