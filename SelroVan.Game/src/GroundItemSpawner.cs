using System.Collections.Generic;
using UnityEngine;
using SelroVan.Rules.Items;
using Mirror;

namespace SelroVan.Game
{
    /// <summary>
    /// Server side of ground items: reconcile the world's ground list with spawned
    /// prefabs.
    /// </summary>
    public class GroundItemSpawner : MonoBehaviour
    {
        public GameObject ItemPrefab;

        public GameObject MoneyPrefab;

        public float ZOffset = 0.1f;

        /// <summary>
        /// One spawned object per rules Item; the key is the Item instance itself, so two
        /// equal-looking items are still two piles.
        /// </summary>
        private readonly Dictionary<Item, GameObject> drawn = new Dictionary<Item, GameObject>();

        private void OnEnable()
        {
            Ground.Added += Show;
            Ground.Removed += Hide;
        }

        /// <summary>
        /// Unsubscribe before destroying, so no late Added event spawns into a dictionary being
        /// cleared.
        /// </summary>
        private void OnDisable()
        {
            Ground.Added -= Show;
            Ground.Removed -= Hide;

            // Entries may already be destroyed by Unity; a null check skips those.
            foreach (KeyValuePair<Item, GameObject> pair in drawn)
            {
                if (pair.Value != null)
                {
                    NetworkServer.Destroy(pair.Value);
                }
            }
            drawn.Clear();
        }

        private void Show(GroundItem entry)
        {
            if (!NetworkServer.active)
            {
                return; // only a server spawns networked objects
            }
            // A duplicate notification must not double-spawn the pile - the old one
            // would leak into the NetworkServer registry forever.
            if (entry.Item == null || drawn.ContainsKey(entry.Item))
            {
                return;
            }

            // Null only when both prefabs are unset; then the pile is simply not shown.
            GameObject prefab = PrefabFor(entry.Item);

            if (prefab == null)
            {
                return;
            }

            Vector3 pos = new Vector3(entry.X, entry.Y, ZOffset);
            // X and Y come from the rules world; Z is a fixed offset, 0.1 by default.
            GameObject go = Instantiate(prefab, pos, Quaternion.identity);
            go.name = "Item (" + entry.Item.Name + ")";

            var tag = go.GetComponent<GroundItemTag>();
            if (tag != null)
            {
                tag.Item = entry.Item;
            }

            // The art numbers must be set before Spawn so the first sync already carries them.
            Describe(go, entry.Item);

            NetworkServer.Spawn(go);
            // Recorded after Spawn; Hide looks here, so an unrecorded pile could never be removed.
            drawn[entry.Item] = go;
        }

        private GameObject PrefabFor(Item item)
        {
            // The money prefab is optional; without it money falls back to the ordinary item
            // prefab.
            if (MoneyPrefab != null && Money.Is(item))
            {
                return MoneyPrefab;
            }
            return ItemPrefab;
        }

        /// <summary>
        /// What the client needs to pick the right item art: the template's vnum
        /// and type, two ints on the network.
        /// </summary>
        private void Describe(GameObject go, Item item)
        {
            // Without a template the pile keeps whatever sprite its prefab has.
            if (item?.Template == null)
            {
                return;
            }

            var art = go.GetComponent<GroundItemArt>();
            if (art == null)
            {
                return;
            }

            art.Vnum = item.Template.Vnum;
            art.Type = (int)item.Template.Type;
        }

        private void Hide(Item item)
        {
            if (item == null)
            {
                return;
            }
            if (!drawn.TryGetValue(item, out GameObject go))
            {
                return;
            }
            // Removed from the map before destroying, so a repeated Removed event finds nothing
            // and returns.
            drawn.Remove(item);
            if (go != null)
            {
                NetworkServer.Destroy(go);
            }
        }
    }
}
