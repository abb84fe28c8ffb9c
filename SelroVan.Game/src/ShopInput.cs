using System.Collections.Generic;
using SelroVan.Rules;
using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Progression;
using Mirror;
using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// A player's end of the shops, on whoever owns the player. The server decides who is a
    /// keeper and whether the keeper is still within reach; the client is never trusted there.
    /// </summary>
    [AddComponentMenu("SelroVan/Shop Input")]
    [RequireComponent(typeof(CharacterView))]
    public class ShopInput : NetworkBehaviour
    {
        /// <summary>
        /// Set in Awake from the required CharacterView, so it is null only if that component is
        /// removed later.
        /// </summary>
        private CharacterView view;
        /// <summary>The keeper last negotiated with, or null.</summary>
        private NetworkIdentity openKeeper;
        /// <summary>Inside this and the counter is reachable.</summary>
        public const float ShopRange = 6f;
        /// <summary>A goal that counts arriving once the walk is inside this, shorter than the
        /// range the shop opens at, so the walk ends well inside ShopRange.</summary>
        private const float ArrivalRange = 3.96f;
        /// <summary>Used when no combat service supplies a random source.</summary>
        private static readonly IRandomSource DefaultRandom = new SystemRandomSource();

        private void Awake() => view = GetComponent<CharacterView>();

        /// <summary>Client to server: open a keeper's list, walking there first if needed.</summary>
        [Command]
        public void CmdRequestShop(NetworkIdentity keeper)
        {
            // Every command re-reads the character and checks it, because a client can send
            // commands while dead or before the character is bound.
            var self = view != null ? view.Character : null;
            if (self == null || !self.IsAlive || keeper == null) return;
            if (!IsKeeper(keeper)) return;       // server decides what is a keeper
            Reach(keeper, () => SendStock(keeper));
        }

        [Command]
        public void CmdBuy(int handle)
        {
            var self = view != null ? view.Character : null;
            if (self == null || !self.IsAlive) return;
            // The keeper must have been opened by SendStock and still be within ShopRange; a
            // client cannot trade with a keeper it never opened or has walked away from.
            if (openKeeper == null || !InReach(openKeeper)) return;
            Say(self, ShopVerbs.Buy(self, handle, Near(self), WorldClock.Hour, RandomFor(self),
                null, KeeperCharacter()));
            // Runs after the trade whether it succeeded or not, so the projection, stock and
            // inventory always reflect the current server state.
            After(self);
        }

        [Command]
        public void CmdSell(int handle)
        {
            var self = view != null ? view.Character : null;
            if (self == null || !self.IsAlive) return;
            if (openKeeper == null || !InReach(openKeeper)) return;
            Say(self, ShopVerbs.Sell(self, handle, Near(self), WorldClock.Hour, RandomFor(self),
                null, KeeperCharacter()));
            After(self);
        }

        /// <summary>Client to server: the shop window was closed.</summary>
        [Command]
        public void CmdCloseShop()
        {
            // Clearing the keeper makes any later buy or sell a no-op until a shop is opened
            // again.
            openKeeper = null;
        }

        /// <summary>The keeper negotiated with, or null when there is none.</summary>
        private Character KeeperCharacter()
        {
            // A keeper that lost its CharacterView or character yields null, and the trade verbs
            // receive null for it.
            var view = openKeeper != null ? openKeeper.GetComponent<CharacterView>() : null;
            return view != null ? view.Character : null;
        }

        private void After(Character self)
        {
            view.PushProjection();
            // The list is re-sent after every trade so the client shows the current stock.
            if (openKeeper != null) SendStock(openKeeper);
            InventoryChanged.Notify(self);
        }

        /// <summary>Sends each line the trade produced to the player as a system message.</summary>
        private void Say(Character self, List<string> said)
        {
            foreach (var s in said) Messenger.Send(self, GameMessage.System(s));
        }

        /// <summary>
        /// Is a keeper exactly when the rules give its character a shop.
        /// </summary>
        private static bool IsKeeper(NetworkIdentity identity)
        {
            var view = identity.GetComponent<CharacterView>();
            return view != null && view.Character != null && Shopping.ShopOf(view.Character) != null;
        }

        /// <summary>Run the verb at once when the keeper is in reach; otherwise walk to the keeper
        /// and run it on arrival, checking again that the player is alive and in reach.</summary>
        private void Reach(NetworkIdentity keeper, System.Action arrived)
        {
            if (keeper == null || arrived == null) return;
            if (InReach(keeper))
            {
                arrived();
                return;
            }
            // Without a movement component there is no walk, so an out-of-reach request is dropped
            // silently.
            var move = GetComponent<CharacterMovement>();
            if (move == null) return;

            // The arrival callback runs later, so everything is checked again inside it: the
            // keeper may be despawned, the player dead, or the walk ended outside ShopRange.
            var walkingTo = keeper;
            move.Approach(keeper.transform, ArrivalRange, () =>
            {
                var self = view != null ? view.Character : null;
                if (walkingTo == null || view == null || self == null) return;
                if (!self.IsAlive) return;
                if (!InReach(walkingTo)) return;
                arrived();
            });
        }

        /// <summary>
        /// Straight-line distance in world units, inclusive: exactly 6 away still counts.
        /// </summary>
        private bool InReach(NetworkIdentity keeper)
        {
            return keeper != null
                && Vector3.Distance(transform.position, keeper.transform.position) <= ShopRange;
        }

        /// <summary>
        /// Everyone within ShopRange of the speaker, the speaker included, since the registry holds
        /// them too; an unregistered speaker yields an empty list.
        /// </summary>
        private static List<Character> Near(Character who)
        {
            var listeners = new List<Character>();
            if (who == null) return listeners;
            var here = CharacterRegistry.ViewFor(who);
            if (here == null) return listeners;
            foreach (var other in CharacterRegistry.All)
            {
                if (other == null || other.Character == null) continue;
                if (Vector3.Distance(other.transform.position, here.transform.position) > ShopRange) continue;
                listeners.Add(other.Character);
            }
            return listeners;
        }

        private void SendStock(NetworkIdentity keeper)
        {
            var self = view != null ? view.Character : null;
            if (self == null || keeper == null) return;
            var ownerView = keeper.GetComponent<CharacterView>();
            var owner = ownerView != null ? ownerView.Character : null;
            if (owner == null) return;
            var shop = Shopping.ShopOf(owner);
            if (shop == null) return;

            // A refusal, for instance at an hour the keeper will not trade, clears the open keeper
            // and sends an empty list with the refusal text, so later buys and sells are rejected.
            var refusal = Shopping.Refusal(owner, self, WorldClock.Hour);
            openKeeper = refusal == null ? keeper : null;
            var rows = refusal == null ? ShopListing.Rows(owner, shop) : new List<ShopRow>();
            var items = new ShopItemRow[rows.Count];
            for (var i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                items[i] = new ShopItemRow
                {
                    Handle = row.Handle, Display = row.Display, Detail = row.Detail,
                    Price = row.Price, Count = row.Count, Endless = row.Endless,
                    Level = row.Level, Vnum = row.Vnum, Type = row.Type,
                };
            }
            // The player's own gold and silver ride along so the window can show what is
            // affordable without a separate update.
            connectionToClient.Send(new ShopResponse
            {
                KeeperNetId = keeper.netId, Title = owner.Name, Rows = items, Refusal = refusal,
                Gold = self.Gold, Silver = self.Silver,
            });
        }

        /// <summary>
        /// Uses the combat service's random source when there is one, so trades draw from the same
        /// stream as combat.
        /// </summary>
        private static IRandomSource RandomFor(Character who)
        {
            return CombatService.Active != null && CombatService.Active.Random != null
                ? CombatService.Active.Random : DefaultRandom;
        }
    }
}
