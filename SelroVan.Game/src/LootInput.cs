using System.Collections.Generic;
using SelroVan.Rules;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;
using Mirror;
using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// Container interactions: pick up loose gear, open and work a corpse, a
    /// chest or a bag. Every command re-checks that the other thing is still
    /// there and still in reach, never trusting the client.
    /// </summary>
    [AddComponentMenu("SelroVan/Loot Input")]
    [RequireComponent(typeof(CharacterView))]
    public class LootInput : NetworkBehaviour
    {
        private CharacterView view;

        private void Awake()
        {
            view = GetComponent<CharacterView>();
        }

        [Command]
        public void CmdRequestLoot(NetworkIdentity corpse)
        {
            // Every command looks up the character fresh rather than trusting anything the client
            // sent about it.
            Character self = view != null ? view.Character : null;
            if (self == null || !self.IsAlive)
            {
                return;
            }

            // Walk over first, whatever we are opening turns out to be.
            if (ContainerOf(corpse) == null)
            {
                // Not a container, so it is treated as loose gear on the ground; PickUp does
                // nothing if it is neither.
                Reach(corpse, () => PickUp(self, corpse));
                return;
            }

            // The container is looked up again on arrival, because the thing may have been removed
            // or changed during the walk.
            Reach(corpse, () =>
            {
                Item target = ContainerOf(corpse);
                if (target == null)
                {
                    return;
                }
                SendContents(corpse, target);
            });
        }

        [Command]
        public void CmdTakeLoot(NetworkIdentity corpse, int index)
        {
            // Nothing is done unless the identity still names something that can hold things.
            Item container = ContainerOf(corpse);
            if (container == null)
            {
                return;
            }

            Character self = view != null ? view.Character : null;
            if (self == null || !self.IsAlive)
            {
                return;
            }

            // Re-checked here, not just when the list arrived: they may have
            // walked away while it was in flight.
            if (!InReach(corpse))
            {
                return;
            }

            // The index refers to the list the client was last shown. An index outside the current
            // contents resends the list instead of taking anything, so a stale client catches up.
            List<Item> listed = Containers.Snapshot(container);
            if (index < 0 || index >= listed.Count)
            {
                SendContents(corpse, container);
                return;
            }

            // Each line of text from the verb goes to the taker as a system message.
            foreach (string text in ItemVerbs.TakeFrom(self, listed[index], container))
            {
                Messenger.Send(self, GameMessage.System(text));
            }
            // The projection is pushed before the list is resent, so the client's own state and
            // the container view agree.
            view.PushProjection();
            SendContents(corpse, container);
            InventoryChanged.Notify(self);
        }

        [Command]
        public void CmdCloseLoot()
        {
            // Nothing held open, so nothing to do -- the command exists so a
            // client can say it, not because the server needs to hear it.
        }

        [Command]
        public void CmdWorkLock(NetworkIdentity corpse, bool unlock)
        {
            Item container = ContainerOf(corpse);
            if (container == null)
            {
                return;
            }

            Character self = view != null ? view.Character : null;
            if (self == null || !self.IsAlive)
            {
                return;
            }

            if (!InReach(corpse))
            {
                return;
            }

            // True unlocks the container; false only opens it.
            IEnumerable<string> result = unlock
                ? ItemVerbs.UnlockItem(self, container)
                : ItemVerbs.OpenItem(self, container);
            foreach (string text in result)
            {
                Messenger.Send(self, GameMessage.System(text));
            }

            // The list is resent even when the verb failed, so the client shows the current closed
            // and locked state.
            SendContents(corpse, container);
        }

        /// <summary>
        /// Walks until the thing is close enough, then runs arrived.
        /// </summary>
        private void Reach(NetworkIdentity target, System.Action arrived)
        {
            if (target == null || arrived == null)
            {
                return;
            }

            // Already close enough: runs at once, with no walk.
            if (InReach(target))
            {
                arrived();
                return;
            }

            // Without a movement component, nothing runs and no walk starts.
            CharacterMovement walk = GetComponent<CharacterMovement>();
            if (walk == null)
            {
                return;
            }

            // Kept so the callback can check nothing changed while we walked.
            NetworkIdentity walkingTo = target;
            // 1.5 is the same distance InReach accepts, since 1.5 squared is 2.25. The callback
            // checks reach again anyway before it acts.
            walk.Approach(target.transform, 1.5f, () =>
            {
                if (walkingTo == null || view == null || view.Character == null)
                {
                    return;
                }
                // Long walk: they may have died, or the thing may be gone.
                if (!view.Character.IsAlive)
                {
                    return;
                }
                // The thing may have moved or despawned during the walk, so reach is checked again
                // before acting.
                if (!InReach(walkingTo))
                {
                    return;
                }
                arrived();
            });
        }

        private void PickUp(Character self, NetworkIdentity identity)
        {
            if (self == null || identity == null)
            {
                return;
            }

            GroundItemTag tag = identity.GetComponent<GroundItemTag>();
            if (tag == null || tag.Item == null)
            {
                return;
            }

            foreach (string text in ItemVerbs.GetItem(self, tag.Item))
            {
                Messenger.Send(self, GameMessage.System(text));
            }
            // As in CmdTakeLoot, the projection is pushed first and then listeners are told the
            // inventory changed.
            view.PushProjection();
            InventoryChanged.Notify(self);
        }

        private void SendContents(NetworkIdentity corpse, Item container)
        {
            bool closed = container.IsClosed;
            // A closed container sends no rows, only its name and lock state, so a closed chest
            // shows nothing of what is inside.
            List<Item> listed = closed ? null : Containers.Snapshot(container);
            string[] rows = new string[listed == null ? 0 : listed.Count];
            for (int i = 0; i < rows.Length; i++)
            {
                rows[i] = ItemListing.Describe(view.Character, listed[i]);
            }

            // A key vnum of 0 means the container takes no key, so it is not lockable and the key
            // lookup is skipped.
            int keyVnum = container.Template.KeyVnum;
            connectionToClient.Send(new LootResponse
            {
                CorpseNetId = corpse.netId,
                Title = container.Name,
                Rows = rows,
                Closed = closed,
                Locked = Containers.Has(container, ContainerFlags.Locked),
                Lockable = keyVnum != 0,
                HasKey = keyVnum != 0 && ItemVerbs.HasKeyFor(view.Character, keyVnum),
            });
        }

        /// <summary>
        /// What the thing under this identity actually is, if it is a container
        /// at all. A corpse, a chest and a bag are all this.
        /// </summary>
        private Item ContainerOf(NetworkIdentity identity)
        {
            if (identity == null)
            {
                return null;
            }
            GroundItemTag tag = identity.GetComponent<GroundItemTag>();
            if (tag == null || tag.Item == null)
            {
                return null;
            }
            // Loose gear that cannot hold things gives null, which CmdRequestLoot takes as the
            // pick-up path.
            return tag.Item.CanHoldThings ? tag.Item : null;
        }

        /// <summary>
        /// The two checks that matter for looting from across the world: is the
        /// thing still spawned, and is it close enough to touch.
        /// </summary>
        private bool InReach(NetworkIdentity corpse)
        {
            if (corpse == null)
            {
                return false;
            }

            // Only x and y count, so depth on z never puts a thing out of reach.
            Vector3 from = transform.position;
            Vector3 to = corpse.transform.position;
            float dx = to.x - from.x;
            float dy = to.y - from.y;
            // Squared distance against 2.25 is a reach of 1.5 units with no square root; for
            // example dx 1, dy 1 gives 2, which is in reach.
            return dx * dx + dy * dy <= 2.25f;
        }
    }
}
