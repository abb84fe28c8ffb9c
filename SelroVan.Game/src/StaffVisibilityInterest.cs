using System.Collections.Generic;
using SelroVan.Rules.Commands;
using Mirror;
using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// Keeps a hidden character out of view of anyone NOT cleared to see it.
    ///
    /// Hooks BOTH observer decisions: OnRebuildObservers STRIPS a hide that arrived
    /// after the player was already being watched, and OnCheckObserver REFUSES one
    /// that arrives first. Once a watcher is refused, the next rebuild destroys their
    /// copy instead of recreating it. Lifting the hide restores sight on the same
    /// path: a rebuild runs, everyone is cleared again, copies respawn.
    /// </summary>
    [AddComponentMenu("SelroVan/Staff Visibility Interest")]
    public class StaffVisibilityInterest : SpatialHashingInterestManagement
    {
        public override bool OnCheckObserver(NetworkIdentity identity, NetworkConnectionToClient newObserver)
        {
            // The spatial check runs first; this only narrows who may see the character, never
            // adds observers.
            if (!base.OnCheckObserver(identity, newObserver)) return false;
            return MayObserve(identity, newObserver);
        }

        public override void OnRebuildObservers(NetworkIdentity identity, HashSet<NetworkConnectionToClient> newObservers)
        {
            base.OnRebuildObservers(identity, newObservers);
            // Rebuild filters the same set with the same rule, so a hide applied after spawn takes
            // effect at the next rebuild.
            newObservers.RemoveWhere(conn => !MayObserve(identity, conn));
        }

        /// <summary>
        /// A visible subject goes to everyone — sight check included, as before.
        /// A hidden one goes only to watchers whose trust clears InvisLevel, and
        /// NEVER suppresses their own connection: a body must exist on the owner's
        /// client for placement, the connection anchor and the move command to work.
        /// </summary>
        private static bool MayObserve(NetworkIdentity identity, NetworkConnectionToClient observer)
        {
            // Null inputs are let through, so only the spatial check applies to them.
            if (identity == null || observer == null) return true;
            // The owner always sees its own character, whatever its InvisLevel.
            if (identity.connectionToClient == observer) return true;

            var subjectView = identity.GetComponent<CharacterView>();
            var subject = subjectView != null ? subjectView.Character : null;
            // InvisLevel of zero or less means visible; non-character objects are never hidden.
            if (subject == null || subject.InvisLevel <= 0) return true;

            if (observer.identity == null) return false; // not in world yet — fail closed
            var watcherView = observer.identity.GetComponent<CharacterView>();
            var watcher = watcherView != null ? watcherView.Character : null;
            // A connection without a character has no trust to compare, so it is refused.
            if (watcher == null) return false;

            // Equal trust is enough: trust 2 sees a character with InvisLevel 2 but not 3.
            return Interpreter.TrustOf(watcher) >= subject.InvisLevel;
        }
    }
}
