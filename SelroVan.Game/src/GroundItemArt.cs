using UnityEngine;
using SelroVan.Rules;
using SelroVan.Rules.Items;
using Mirror;

namespace SelroVan.Game
{
    /// <summary>
    /// Moves a ground pile's picture from the server to the client.
    ///
    /// Two numbers. The vnum says which item; the type is the fall-back when the
    /// vnum has no art of its own.
    ///
    /// The art goes looked up rather than carried: a texture does not fit in a sync
    /// variable.
    ///
    /// When nothing is found for the pair, the sprite the prefab arrived with stays.
    /// </summary>
    public class GroundItemArt : NetworkBehaviour
    {
        /// <summary>
        /// Reset on every applied art, so a prefab scaled for another picture still ends at unit
        /// scale.
        /// </summary>
        public static readonly Vector3 ArtScale = Vector3.one;

        // The type goes as an int; the lookup reads it back as the enum it was sent as.
        [SyncVar(hook = nameof(OnVnumChanged))]
        public int Vnum;

        [SyncVar(hook = nameof(OnTypeChanged))]
        public int Type;

        /// <summary>
        /// Either hook may fire before the other value has arrived; Apply reads both fields as they
        /// stand, so the later hook settles the pair.
        /// </summary>
        private void OnVnumChanged(int _, int __) => Apply();
        private void OnTypeChanged(int _, int __) => Apply();

        /// <summary>
        /// Runs after the initial sync variables are set, so the first Apply sees both numbers.
        /// </summary>
        public override void OnStartClient()
        {
            base.OnStartClient();
            // Once, for the first sync; later changes come through the hooks.
            Apply();
        }

        private void Apply()
        {
            Sprite art = ItemArtLibrary.For(Vnum, (ItemType)Type);
            // No art found: keep the prefab's own sprite rather than blanking it.
            if (art == null)
            {
                return;
            }

            // The renderer may sit on a child of the prefab; without one there is nothing to draw
            // on.
            SpriteRenderer sprite = GetComponentInChildren<SpriteRenderer>();
            if (sprite == null)
            {
                return;
            }

            sprite.sprite = art;
            transform.localScale = ArtScale;
        }
    }
}
