using System;
using UnityEngine;
using SelroVan.Rules.Items;

namespace SelroVan.Game
{
    /// <summary>
    /// Which icon goes on an item.
    ///
    /// Entries are keyed by vnum or by lower-case item type. A vnum's own entry wins
    /// over its type's.
    /// </summary>
    [AddComponentMenu("SelroVan/Item Art Library")]
    public class ItemArtLibrary : MonoBehaviour
    {
        /// <summary>
        /// Serializable so the inspector can edit entries.
        /// </summary>
        [Serializable]
        public struct Entry
        {
            public string key;
            public Sprite sprite;
        }

        /// <summary>
        /// Last one to wake wins; For returns null while no library exists.
        /// </summary>
        public static ItemArtLibrary Active { get; private set; }

        [SerializeField] private Entry[] entries = Array.Empty<Entry>();

        /// <summary>
        /// Null becomes an empty array, so Find never walks a null list.
        /// </summary>
        public void SetArt(Entry[] art) => entries = art ?? Array.Empty<Entry>();

        private void Awake() => Active = this;

        private void OnDestroy()
        {
            // Only clears when this is still the active library, so destroying an older instance
            // leaves a newer one in place.
            if (Active == this) Active = null;
        }

        /// <summary>
        /// The item's art: its vnum's tile when set, else its type's, else null.
        /// </summary>
        public static Sprite For(Item item)
        {
            if (item?.Template != null)
            {
                return For(item.Template.Vnum, item.Template.Type);
            }
            return null;
        }

        /// <summary>
        /// The same question when only the ids are on hand.
        /// </summary>
        public static Sprite For(int vnum, ItemType type)
        {
            if (Active == null)
            {
                return null;
            }
            // Vnum first: 42 looks up key "42", and only when that has no sprite does the type,
            // e.g. "weapon", get tried.
            return Active.Find(vnum.ToString())
                ?? Active.Find(type.ToString().ToLowerInvariant());
        }

        private Sprite Find(string key)
        {
            if (string.IsNullOrEmpty(key) || entries == null)
            {
                return null;
            }
            foreach (Entry entry in entries)
            {
                // Entries without a sprite are skipped, so a blank vnum entry still falls through
                // to the type's. The first match in array order wins.
                if (entry.sprite != null
                    && string.Equals(entry.key, key, StringComparison.OrdinalIgnoreCase))
                {
                    return entry.sprite;
                }
            }
            return null;
        }
    }
}
