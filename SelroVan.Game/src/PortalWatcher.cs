using System.Collections.Generic;
using SelroVan.Rules;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Movement;
using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// Carries a player through a portal they step onto.
    ///
    /// A portal lying under a player carries them to its destination once;
    /// they are not carried again until they have left the portal.
    /// Mobiles are never carried.  Runs on the server only.
    /// </summary>
    [AddComponentMenu("SelroVan/Portal Watcher")]
    public class PortalWatcher : MonoBehaviour
    {
        /// <summary>How close a portal must lie to count as underfoot, on
        /// top of the character's own footprint.</summary>
        public float Reach = 0.5f;

        /// <summary>
        /// The portal each character already stands on, so the same portal
        /// does not carry them again until they leave it.
        /// </summary>
        private readonly Dictionary<Character, Item> where = new();
        /// <summary>
        /// A snapshot of the registry, reused each frame, so relocating a character while iterating
        /// does not change the collection being walked.
        /// </summary>
        private readonly List<CharacterView> seen = new();

        private void Update()
        {
            // Clients never move anyone; only the running server carries players.
            if (!Mirror.NetworkServer.active)
            {
                return;
            }

            seen.Clear();
            seen.AddRange(CharacterRegistry.All);
            foreach (CharacterView view in seen)
            {
                Character character = view != null ? view.Character : null;
                if (character == null)
                {
                    continue;
                }
                // Mobiles are never carried, and any remembered portal for them is dropped.
                if (character.IsNpc)
                {
                    where.Remove(character);
                    continue;
                }

                Look(view, character);
            }
        }

        /// <summary>
        /// If the character has just stepped onto a portal, move them; and
        /// either way remember where they are, so the same portal is not used
        /// again until they leave and come back.
        /// </summary>
        private void Look(CharacterView view, Character self)
        {
            Item under = PortalUnder(self);
            if (under is null)
            {
                where.Remove(self);
                return;
            }

            // Standing still on the same portal does nothing. Stepping straight from one portal
            // onto a different one carries the player again.
            if (where.TryGetValue(self, out Item before) && ReferenceEquals(before, under))
            {
                return;
            }
            where[self] = under;

            Step(view, self, under);
        }

        /// <summary>The nearest portal lying within reach of the character,
        /// if any.</summary>
        private Item PortalUnder(Character self)
        {
            Item best = null;
            float bestDistance = float.MaxValue;
            // The reach grows with the character's footprint, so larger characters pick up portals
            // from farther off.
            float reach = Reach + Footprint.RadiusOf(self);

            foreach (GroundItem lay in Ground.All)
            {
                Item item = lay.Item;
                if (item?.Template is null || item.Type != ItemType.Portal)
                {
                    continue;
                }

                float dx = lay.X - self.X;
                float dy = lay.Y - self.Y;
                // A cheap square check runs first; the nearest portal by squared distance then
                // wins.
                if (Mathf.Abs(dx) > reach || Mathf.Abs(dy) > reach)
                {
                    continue;
                }

                float d = dx * dx + dy * dy;
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = item;
                }
            }
            return best;
        }

        /// <summary>
        /// Carry the character to the centre of the portal's destination
        /// room, if they may enter and the portal leads somewhere.
        /// </summary>
        private void Step(CharacterView view, Character self, Item portal)
        {
            // The portal counts as used before these checks, so a refused or failed step is not
            // retried until the player leaves and re-enters the portal.
            if (!Gateway.MayEnter(self, out string refusal))
            {
                if (refusal != null)
                {
                    Messenger.Send(self, GameMessage.System(refusal));
                }
                return;
            }
            if (!WorldRooms.TryRoomAt(self.X, self.Y, out int here))
            {
                return;
            }
            if (!Gateway.LeadsSomewhere(self, here, portal.PortalTo))
            {
                Messenger.Send(self, GameMessage.System("The portal doesn't seem to go anywhere."));
                return;
            }
            if (!WorldRooms.TryCentreOf(portal.PortalTo, out (float X, float Y) to))
            {
                return;
            }
            if (!CommandDispatcher.CanRelocate(view))
            {
                return;
            }
            Messenger.Send(self, GameMessage.System(
                "You walk through the portal and find yourself somewhere else..."));
            CommandDispatcher.Relocate(view, to.X, to.Y, true);
            // The arrival square is checked again after the move. A portal there is recorded as
            // already stood on, so it does not fire on the next frame.
            view.PushProjection();
            // Remember whatever portal the arrival square holds, so it does
            // not carry them straight back.
            if (PortalUnder(self) is Item arrived)
            {
                where[self] = arrived;
            }
            else
            {
                where.Remove(self);
            }
        }
    }
}
