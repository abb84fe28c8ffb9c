using SelroVan.Rules;
using SelroVan.Rules.Commands;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Movement;
using Mirror;
using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// The flee action. The verb module owns the odds and the order of the
    /// messages; this owns what the world does, which is move the body when
    /// the flight worked.
    /// </summary>
    public static class FleeAction
    {
        [Server]
        public static bool Perform(CharacterView view, IRandomSource random)
        {
            // With no character there is nothing to flee, and no messages are sent.
            if (view == null || view.Character == null) return false;
            Character self = view.Character;

            // Taken before the jump: the room the runner has just left is who
            // it has just run from, and that is the room addressed below.
            System.Collections.Generic.List<Character> near = CommandDispatcher.Near(self);
            // A refused leap is a failed flight: with nowhere to go, nothing
            // moves.
            FleeResult outcome = FleeVerb.Flee(self, random, () => Jump(view, self, random));

            // Actor messages go to the runner itself, in the order the verb produced them.
            foreach (string to in outcome.ToActor) Messenger.Send(self, GameMessage.System(to));
            // Sent to the list taken before the jump, not to whoever stands near the landing spot.
            if (outcome.ToRoom != null) CommandDispatcher.Announce(near, self, outcome.ToRoom);

            // Pushed on success and on failure alike.
            view.PushProjection();
            return outcome.Fled;
        }

        /// <summary>
        /// The body moves with the tables. False when there is nowhere to be
        /// flung to.
        /// </summary>
        static bool Jump(CharacterView view, Character self, IRandomSource random)
        {
            // Without an active world grid there is nowhere to land, which counts as a refused
            // leap.
            WalkGrid grid = WorldGrid.Active != null ? WorldGrid.Active.Grid : null;
            if (grid == null) return false;

            // A body that may not be moved does not flee.
            if (!CommandDispatcher.CanRelocate(view)) return false;

            // Nearby characters are gathered again here, at the jump itself. On false no poof is
            // shown and nothing moves.
            if (!FleeJump.Pick(grid, self, CommandDispatcher.Near(self),
                               random, out float x, out float y, 0.45f)) return false;

            // A puff at the spot the body leaves and another where it lands.
            Vector3 from = view.transform.position;
            // The first puff reads the position before Relocate changes it.
            view.ShowPoof(from);

            CommandDispatcher.Relocate(view, x, y, foundTile: true);
            // Only bodies carrying a NetworkTransformBase get the teleport RPC. It keeps the
            // body's original z so its draw depth is unchanged.
            if (view.TryGetComponent<NetworkTransformBase>(out NetworkTransformBase net))
                net.RpcTeleport(new Vector3(x, y, from.z));
            view.ShowPoof(new Vector3(x, y, from.z));
            return true;
        }
    }
}
