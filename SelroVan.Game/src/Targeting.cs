using SelroVan.Rules;
using Mirror;
using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// Which creature a character is currently acting on.
    ///
    /// It matters per player, not globally: two players may be fighting two
    /// different monsters. Here it is the targeted view's netId on the chooser's
    /// own view.
    /// </summary>
    public static class Targeting
    {
        /// <summary>
        /// The shared reach within which a target may be chosen.
        /// </summary>
        public const float SelectRange = 14f;

        /// <summary>Whether the chooser may make the candidate their target now.</summary>
        public static bool CanSelect(CharacterView chooser, CharacterView candidate)
        {
            if (chooser == null || candidate == null || chooser == candidate)
            {
                return false;
            }
            Character attacker = chooser.Character;
            Character target = candidate.Character;
            if (attacker == null || target == null || target.IsDead)
            {
                return false;
            }
            // Only x and y count, so a difference in sprite depth never puts a target out of
            // reach.
            return Vector2.Distance(
                    new Vector2(chooser.transform.position.x, chooser.transform.position.y),
                    new Vector2(candidate.transform.position.x, candidate.transform.position.y)) <= SelectRange;
        }

        /// <summary>
        /// Server side. False, with the target left clear, when the candidate
        /// cannot be selected.
        /// </summary>
        public static bool Select(CharacterView chooser, CharacterView candidate)
        {
            if (chooser == null)
            {
                return false;
            }
            if (!CanSelect(chooser, candidate))
            {
                // A failed select still drops the old target, so a refused click never leaves a
                // stale target in place.
                Clear(chooser);
                return false;
            }
            // The previous target must be read before the netId is overwritten, or it could not be
            // told to stop sending affects.
            CharacterView previous = Resolve(chooser);
            chooser.NetworkTargetNetId = candidate.netId;
            // Reselecting the same target skips the clear, so the chooser's client never briefly
            // loses its affects.
            if (previous != null && previous != candidate)
            {
                previous.ClearAffectsFor(chooser.connectionToClient);
            }
            // This is sent even when the candidate was already the target, so reselecting resends
            // the current affects.
            candidate.SendAffectsTo(chooser.connectionToClient);
            return true;
        }

        public static void Clear(CharacterView chooser)
        {
            if (chooser == null)
            {
                return;
            }
            CharacterView previous = Resolve(chooser);
            // Zero is the "no target" value that Resolve checks for.
            chooser.NetworkTargetNetId = 0;
            if (previous != null)
            {
                previous.ClearAffectsFor(chooser.connectionToClient);
            }
        }

        /// <summary>
        /// The chooser's current target, or null when they choose nothing, the
        /// netId no longer spawns here, or the target is dead. Safe on either
        /// side: each resolves from the spawns it sees.
        /// </summary>
        public static CharacterView Resolve(CharacterView chooser)
        {
            if (chooser == null || chooser.TargetNetId == 0)
            {
                return null;
            }
            NetworkIdentity identity = null;
            // The server is checked first, so on a host the server's spawn table is used.
            if (NetworkServer.active)
            {
                NetworkServer.spawned.TryGetValue(chooser.TargetNetId, out identity);
            }
            else if (NetworkClient.active)
            {
                NetworkClient.spawned.TryGetValue(chooser.TargetNetId, out identity);
            }
            if (identity == null)
            {
                return null;
            }
            CharacterView view = identity.GetComponent<CharacterView>();
            // A dead target resolves to null even though its netId stays set until something
            // clears it.
            if (view == null || view.Character == null || view.Character.IsDead)
            {
                return null;
            }
            return view;
        }
    }
}
