/*
 * Turns a left-click by the owning player into a network command: a loot request for a ground
 * item, or a target select or clear for a character. Update acts only for the owning player, on a
 * fresh press not over UI and with a main camera, and then maps the cursor to a 2D world point.
 * LootableUnder is tried first, so items win over characters; Under is tried only when no item is
 * found or the loot command cannot be sent. Both pickers test sprite bounds and keep the candidate
 * whose bounds centre is nearest the point.
 */
using SelroVan.Rules;
using Mirror;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace SelroVan.Game
{
    /// <summary>
    /// Left-click chooses what this player is acting on. Ground items win where
    /// they overlap a character.
    /// Attach to the player's controller prefab.
    /// </summary>
    [AddComponentMenu("SelroVan/Target Picker")]
    [RequireComponent(typeof(PlayerCombatInput))]
    public class TargetPicker : MonoBehaviour
    {
        // Picking is client-side on purpose: the server re-checks reach before
        // anything happens, so a forged click is no more than a misdirected one.
        private PlayerCombatInput input;

        // Slack around a sprite's bounds, so that a slightly low click on a
        // short sprite still picks the figure.
        public float ClickSlack = 0.25f;

        private void Awake()
        {
            input = GetComponent<PlayerCombatInput>();
        }

        private void Update()
        {
            // Every player's copy of this prefab runs Update, so only the owned one may send
            // commands.
            if (input == null || !input.isOwned)
            {
                return;
            }
            Mouse mouse = Mouse.current;
            if (mouse == null || !mouse.leftButton.wasPressedThisFrame)
            {
                return;
            }
            // A click that lands on UI is left to the UI and picks nothing in the world.
            if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
            {
                return;
            }
            Camera cam = Camera.main;
            if (cam == null)
            {
                return;
            }
            // Only x and y are used from here on; the world depth is dropped.
            Vector3 world = cam.ScreenToWorldPoint(mouse.position.ReadValue());
            Vector2 point = new Vector2(world.x, world.y);

            GroundItemTag ground = LootableUnder(point);
            if (ground != null)
            {
                NetworkIdentity groundIdentity = ground.GetComponent<NetworkIdentity>();
                LootInput looter = GetComponent<LootInput>();
                // When the item has no NetworkIdentity or this object has no LootInput, the click
                // falls through to character picking.
                if (groundIdentity != null && looter != null)
                {
                    looter.CmdRequestLoot(groundIdentity);
                    return;
                }
            }

            CharacterView hit = Under(point);
            if (hit == null)
            {
                // Clicking where no character is drops the current target.
                input.CmdClearTarget();
                return;
            }
            NetworkIdentity identity = hit.GetComponent<NetworkIdentity>();
            // A character without a NetworkIdentity sends no command, so the current target stays
            // as it is.
            if (identity != null)
            {
                input.CmdSelectTarget(identity);
            }
        }

        // The ground item under the point whose sprite is nearest.
        private static GroundItemTag LootableUnder(Vector2 point)
        {
            GroundItemTag best = null;
            float bestDistance = float.MaxValue;
            // Unlike characters, items come from an unsorted scene search on each click, and they
            // get no ClickSlack.
            foreach (GroundItemTag tag in Object.FindObjectsByType<GroundItemTag>(FindObjectsSortMode.None))
            {
                if (tag == null)
                {
                    continue;
                }
                SpriteRenderer renderer = tag.GetComponentInChildren<SpriteRenderer>();
                if (renderer == null || renderer.sprite == null)
                {
                    continue;
                }
                Bounds bounds = renderer.bounds;
                if (point.x < bounds.min.x || point.x > bounds.max.x)
                {
                    continue;
                }
                if (point.y < bounds.min.y || point.y > bounds.max.y)
                {
                    continue;
                }
                // Squared distance orders candidates the same as distance without a square root;
                // on a tie the first one found is kept.
                float distance = ((Vector2)bounds.center - point).sqrMagnitude;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = tag;
                }
            }
            return best;
        }

        // CharacterRegistry rather than a scene search. Where sprites
        // overlap, the nearest centre wins.
        private CharacterView Under(Vector2 point)
        {
            CharacterView best = null;
            float bestDistance = float.MaxValue;
            foreach (CharacterView view in CharacterRegistry.All)
            {
                if (view == null)
                {
                    continue;
                }
                SpriteRenderer renderer = view.GetComponentInChildren<SpriteRenderer>();
                if (renderer == null || renderer.sprite == null)
                {
                    continue;
                }
                Bounds bounds = renderer.bounds;
                // Expand grows the full size, so each side moves out by half of ClickSlack: bounds
                // from x 1 to 2 with 0.25 become 0.875 to 2.125.
                bounds.Expand(new Vector3(ClickSlack, ClickSlack, 0f));
                if (point.x < bounds.min.x || point.x > bounds.max.x)
                {
                    continue;
                }
                if (point.y < bounds.min.y || point.y > bounds.max.y)
                {
                    continue;
                }
                float distance = ((Vector2)bounds.center - point).sqrMagnitude;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = view;
                }
            }
            return best;
        }
    }
}
