// Stand-in for Mirror, written from this tree's callers: the two ends of a connection. Each
// direction is a queue of messages that NetworkServer and NetworkClient deliver to their handlers
// when the network manager pumps them, once a frame.
using System;
using System.Collections.Generic;

namespace Mirror
{
    /// <summary>
    /// One end of a connection between a server and a client.
    /// </summary>
    public abstract class NetworkConnection
    {
        /// <summary>The id the server knows the connection by.</summary>
        public readonly int connectionId;

        /// <summary>Whether this end has accepted the other's authentication.</summary>
        public bool isAuthenticated;

        internal NetworkConnection(int connectionId)
        {
            this.connectionId = connectionId;
        }

        /// <summary>The player object this connection owns, or null while it has none.</summary>
        public NetworkIdentity identity { get; internal set; }

        /// <summary>Queues a message for the other end.</summary>
        public abstract void Send<T>(T message, int channelId = Channels.Reliable) where T : struct, NetworkMessage;

        /// <summary>Closes the connection.</summary>
        public abstract void Disconnect();
    }

    /// <summary>
    /// A message waiting in a connection's queue.
    /// </summary>
    internal struct QueuedMessage
    {
        public Type Type;
        public object Message;
        public int Channel;
    }

    /// <summary>
    /// The server's end of a client's connection.
    /// </summary>
    public class NetworkConnectionToClient : NetworkConnection
    {
        /// <summary>Messages the server has sent and the client has not yet received.</summary>
        internal readonly Queue<QueuedMessage> toClient = new Queue<QueuedMessage>();

        /// <summary>The client's end of this connection.</summary>
        internal LocalConnectionToServer peer;

        /// <summary>Set once the client is ready to receive the spawned objects.</summary>
        internal bool isReady;

        /// <summary>Set by <see cref="Disconnect"/>: the connection closes once its queued messages are out.</summary>
        internal bool disconnectRequested;

        internal NetworkConnectionToClient(int connectionId, string address) : base(connectionId)
        {
            this.address = address;
        }

        /// <summary>The client's address.</summary>
        public string address { get; }

        /// <summary>Queues a message for the client; it arrives when the loop next pumps.</summary>
        public override void Send<T>(T message, int channelId = Channels.Reliable)
        {
            if (!NetworkServer.connections.ContainsKey(connectionId) || disconnectRequested) return;
            toClient.Enqueue(new QueuedMessage { Type = typeof(T), Message = message, Channel = channelId });
            NetworkDiagnostics.OnSend(message, 1);
        }

        /// <summary>
        /// Closes the connection. Messages already sent still reach the client first, the way a
        /// transport flushes before it closes.
        /// </summary>
        public override void Disconnect()
        {
            if (!NetworkServer.connections.ContainsKey(connectionId)) return;
            disconnectRequested = true;
        }

        /// <inheritdoc/>
        public override string ToString() => "connection(" + connectionId + ")";
    }

    /// <summary>
    /// The client's end of a connection to the server in the same process.
    /// </summary>
    internal sealed class LocalConnectionToServer : NetworkConnection
    {
        /// <summary>Messages the client has sent and the server has not yet received.</summary>
        internal readonly Queue<QueuedMessage> toServer = new Queue<QueuedMessage>();

        /// <summary>The server's end of this connection.</summary>
        internal readonly NetworkConnectionToClient peer;

        internal LocalConnectionToServer(NetworkConnectionToClient peer) : base(peer.connectionId)
        {
            this.peer = peer;
        }

        /// <summary>Queues a message for the server; it arrives when the loop next pumps.</summary>
        public override void Send<T>(T message, int channelId = Channels.Reliable)
        {
            toServer.Enqueue(new QueuedMessage { Type = typeof(T), Message = message, Channel = channelId });
        }

        /// <summary>Closes the connection from the client's side.</summary>
        public override void Disconnect()
        {
            if (NetworkClient.connection == this) NetworkClient.DisconnectedLocally();
        }

        /// <inheritdoc/>
        public override string ToString() => "connection to server";
    }
}
