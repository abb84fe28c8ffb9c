// Stand-in for Mirror, written from this tree's callers: the interest manager that lets a
// connection observe the objects near its player. The world is cut into square cells as wide as
// the visibility range; a player sees its own cell and the eight around it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    /// <summary>
    /// Decides which connections observe an object by where their players stand.
    /// </summary>
    public class SpatialHashingInterestManagement : MonoBehaviour
    {
        /// <summary>The width of a cell: how far a player sees.</summary>
        private const float VisibilityRange = 30f;

        /// <summary>How often every spawned object's observers are worked out again, in seconds.</summary>
        private const float RebuildInterval = 1f;

        private float nextRebuild;

        /// <summary>The scene's interest manager is the one the server asks.</summary>
        protected virtual void Awake()
        {
            NetworkServer.aoi = this;
        }

        /// <summary>A destroyed interest manager is asked no more.</summary>
        protected virtual void OnDestroy()
        {
            if (ReferenceEquals(NetworkServer.aoi, this)) NetworkServer.aoi = null;
        }

        /// <summary>Observers follow the players as they move.</summary>
        protected virtual void Update()
        {
            if (!NetworkServer.active || Time.time < nextRebuild) return;
            nextRebuild = Time.time + RebuildInterval;
            foreach (NetworkIdentity identity in new List<NetworkIdentity>(NetworkServer.spawned.Values))
                NetworkServer.RebuildObservers(identity, false);
        }

        /// <summary>Whether a connection that has just become ready may observe the object.</summary>
        public virtual bool OnCheckObserver(NetworkIdentity identity, NetworkConnectionToClient newObserver)
        {
            if (identity == null || newObserver == null || newObserver.identity == null) return false;
            return Neighbours(Cell(identity.transform.position), Cell(newObserver.identity.transform.position));
        }

        /// <summary>Adds to *newObservers* every ready connection whose player is near the object.</summary>
        public virtual void OnRebuildObservers(NetworkIdentity identity, HashSet<NetworkConnectionToClient> newObservers)
        {
            if (identity == null) return;
            (long x, long y) cell = Cell(identity.transform.position);
            foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values)
            {
                if (!conn.isReady || conn.identity == null) continue;
                if (Neighbours(cell, Cell(conn.identity.transform.position))) newObservers.Add(conn);
            }
        }

        private static (long x, long y) Cell(Vector3 position)
        {
            return ((long)Math.Floor(position.x / VisibilityRange), (long)Math.Floor(position.y / VisibilityRange));
        }

        private static bool Neighbours((long x, long y) a, (long x, long y) b)
        {
            return Math.Abs(a.x - b.x) <= 1 && Math.Abs(a.y - b.y) <= 1;
        }
    }
}
