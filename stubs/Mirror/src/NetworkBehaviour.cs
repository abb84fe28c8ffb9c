// Stand-in for Mirror, written from this tree's callers: the base of every networked script,
// telling it where it runs and calling it as it starts and stops on the client.
using UnityEngine;

namespace Mirror
{
    /// <summary>
    /// A script on a networked object. In host mode one object is both the server's and the
    /// client's, so <see cref="isServer"/> and <see cref="isClient"/> can both be true.
    /// </summary>
    [RequireComponent(typeof(NetworkIdentity))]
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        /// <summary>The identity of the object this script is on (or under).</summary>
        public NetworkIdentity netIdentity => GetComponentInParent<NetworkIdentity>(true);

        /// <summary>The object's net id; 0 until it is spawned.</summary>
        public uint netId
        {
            get
            {
                NetworkIdentity identity = netIdentity;
                return identity != null ? identity.netId : 0;
            }
        }

        /// <summary>Whether the object is spawned on the running server.</summary>
        public bool isServer
        {
            get
            {
                NetworkIdentity identity = netIdentity;
                return identity != null && identity.isServer && NetworkServer.active;
            }
        }

        /// <summary>Whether the client in this process owns the object.</summary>
        public bool isOwned
        {
            get
            {
                NetworkIdentity identity = netIdentity;
                return identity != null && identity.isOwned;
            }
        }

        /// <summary>The connection that owns the object on the server, or null.</summary>
        public NetworkConnectionToClient connectionToClient
        {
            get
            {
                NetworkIdentity identity = netIdentity;
                return identity != null ? identity.connectionToClient : null;
            }
        }

        /// <summary>Called when the object is shown to the client.</summary>
        public virtual void OnStartClient()
        {
        }

        /// <summary>Called when the object is taken away from the client.</summary>
        public virtual void OnStopClient()
        {
        }

        /// <summary>Called on the client that owns the object, after <see cref="OnStartClient"/>.</summary>
        public virtual void OnStartAuthority()
        {
        }
    }
}
