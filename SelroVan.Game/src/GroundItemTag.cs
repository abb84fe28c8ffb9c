using UnityEngine;
using SelroVan.Rules.Items;

namespace SelroVan.Game
{
    /// <summary>
    /// Marker on a ground-item prefab instance linking it back to a rules Item.
    /// </summary>
    public class GroundItemTag : MonoBehaviour
    {
        /// <summary>
        /// Server-side link only: it is a plain field, not synced to clients.
        /// </summary>
        public Item Item;
    }
}
