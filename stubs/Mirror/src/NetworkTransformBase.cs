// Stand-in for Mirror, written from this tree's callers: the component that keeps an object's
// transform in step on the clients. In one process the server's transform is the client's, so
// the only thing left to do is the teleport the server announces.
using UnityEngine;

namespace Mirror
{
    /// <summary>
    /// Keeps a networked object's position in step on its clients.
    /// </summary>
    public class NetworkTransformBase : NetworkBehaviour
    {
        /// <summary>Puts the object at *destination* at once, without moving it there smoothly.</summary>
        [ClientRpc]
        public void RpcTeleport(Vector3 destination)
        {
            transform.position = destination;
        }
    }
}
