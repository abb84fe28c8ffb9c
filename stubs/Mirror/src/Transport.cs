// Stand-in for Mirror, written from this tree's callers: the transport component and the
// interface of a transport that listens on a port. No socket is opened: the only client that
// can reach a server is the one in the same process.
using UnityEngine;

namespace Mirror
{
    /// <summary>
    /// A transport whose listening port can be read and set.
    /// </summary>
    public interface PortTransport
    {
        /// <summary>The port the server listens on and the client connects to.</summary>
        ushort Port { get; set; }
    }

    /// <summary>
    /// The network manager's transport. It carries the port; the connection between a server
    /// and the client in the same process is made by <see cref="NetworkServer"/> and
    /// <see cref="NetworkClient"/> themselves.
    /// </summary>
    public class Transport : MonoBehaviour, PortTransport
    {
        /// <summary>The port the server listens on and the client connects to.</summary>
        public ushort Port { get; set; } = 7777;
    }
}
