// Stand-in for Mirror, written from this tree's callers: the component that makes an object
// networked, with its net id, its owner and the connections that observe it.
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    /// <summary>
    /// Identifies a networked object on the server and its clients.
    /// </summary>
    public sealed class NetworkIdentity : MonoBehaviour
    {
        private Dictionary<int, NetworkConnectionToClient> observerMap = new Dictionary<int, NetworkConnectionToClient>();

        /// <summary>The id the object is spawned under; 0 until it is spawned.</summary>
        public uint netId { get; internal set; }

        /// <summary>The connection that owns the object on the server, or null.</summary>
        public NetworkConnectionToClient connectionToClient { get; internal set; }

        /// <summary>The connections that see the object, by connection id.</summary>
        public Dictionary<int, NetworkConnectionToClient> observers => observerMap;

        /// <summary>Spawned on the running server.</summary>
        internal bool isServer;

        /// <summary>Shown to the client in this process.</summary>
        internal bool isClient;

        /// <summary>Owned by the client in this process.</summary>
        internal bool isOwned;

        /// <summary>
        /// Clears what a copy made with Instantiate took over from its original, before a spawn.
        /// </summary>
        internal void ResetState()
        {
            observerMap = new Dictionary<int, NetworkConnectionToClient>();
            netId = 0;
            connectionToClient = null;
            isServer = false;
            isClient = false;
            isOwned = false;
        }

        /// <summary>The networked behaviours of this object and its children.</summary>
        internal NetworkBehaviour[] Behaviours()
        {
            return GetComponentsInChildren<NetworkBehaviour>(true);
        }

        /// <summary>An object destroyed without NetworkServer.Destroy still leaves the spawned sets.</summary>
        private void OnDestroy()
        {
            if (isServer) NetworkServer.Despawn(this);
            else if (isClient) NetworkClient.DespawnLocal(this);
        }
    }
}
