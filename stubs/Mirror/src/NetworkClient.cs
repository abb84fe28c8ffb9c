// Stand-in for Mirror, written from this tree's callers: the client side of host mode. The only
// server a client can reach is the one in the same process: reaching another process would need
// Mirror's code weaving, which no stand-in can do, so a client started without a server here
// reports that it could not connect and stops.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    /// <summary>
    /// The client: its connection, the objects it has been shown and its message handlers.
    /// </summary>
    public static class NetworkClient
    {
        /// <summary>A registered handler and whether it needs an authenticated connection.</summary>
        private struct Handler
        {
            public Action<object> Invoke;
            public bool RequireAuthentication;
        }

        private enum State { Disconnected, Connecting, Connected }

        private static readonly Dictionary<Type, Handler> handlers = new Dictionary<Type, Handler>();
        private static readonly HashSet<Type> reportedUnhandled = new HashSet<Type>();
        private static State state;
        private static string connectFailure;

        /// <summary>Told when the connection is closed by the server or fails to open.</summary>
        internal static Action OnDisconnectedInternal;

        /// <summary>Whether the client is connecting or connected.</summary>
        public static bool active => state != State.Disconnected;

        /// <summary>Whether the client is connected.</summary>
        public static bool isConnected => state == State.Connected;

        /// <summary>The client's own player, or null while it has none.</summary>
        public static NetworkIdentity localPlayer { get; private set; }

        /// <summary>The connection to the server, or null while there is none.</summary>
        public static NetworkConnection connection { get; private set; }

        /// <summary>The objects this client has been shown, by net id.</summary>
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();

        //--- handlers ------------------------------------------------------------------

        /// <summary>Registers the handler for a message type, replacing any there was.</summary>
        public static void RegisterHandler<T>(Action<T> handler, bool requireAuthentication = true)
            where T : struct, NetworkMessage
        {
            if (handlers.ContainsKey(typeof(T)))
                Debug.LogWarning("NetworkClient.RegisterHandler replacing the handler for " + typeof(T).FullName +
                    ". Use ReplaceHandler to replace one on purpose.");
            Set(handler, requireAuthentication);
        }

        /// <summary>Registers the handler for a message type, replacing any there was.</summary>
        public static void ReplaceHandler<T>(Action<T> handler, bool requireAuthentication = true)
            where T : struct, NetworkMessage
        {
            Set(handler, requireAuthentication);
        }

        private static void Set<T>(Action<T> handler, bool requireAuthentication)
        {
            handlers[typeof(T)] = new Handler
            {
                Invoke = message => handler((T)message),
                RequireAuthentication = requireAuthentication
            };
        }

        /// <summary>Removes the handler for a message type; false when there was none.</summary>
        public static bool UnregisterHandler<T>() where T : struct, NetworkMessage
        {
            return handlers.Remove(typeof(T));
        }

        /// <summary>Queues a message for the server; it arrives when the loop next pumps.</summary>
        public static void Send<T>(T message, int channelId = Channels.Reliable) where T : struct, NetworkMessage
        {
            if (!isConnected)
            {
                Debug.LogError("NetworkClient.Send " + typeof(T).Name + ": the client is not connected.");
                return;
            }
            connection.Send(message, channelId);
        }

        //--- connecting ----------------------------------------------------------------

        /// <summary>
        /// Starts connecting to *address*. A server running in this process accepts at once;
        /// anything else fails at the next pump.
        /// </summary>
        internal static void Connect(string address, ushort port)
        {
            state = State.Connecting;
            NetworkConnectionToClient conn = NetworkServer.ConnectLocalClient();
            if (conn == null)
            {
                connectFailure = "Client could not connect to " + address + ":" + port + ": " + (NetworkServer.active
                    ? "the server in this process is full."
                    : "no server is running in this process, and this build can only reach a server in its own process.");
                return;
            }
            connection = conn.peer;
            state = State.Connected;
        }

        /// <summary>
        /// Delivers, in order, the messages the server had sent when the pump began, and fails a
        /// connection attempt that found no server in this process.
        /// </summary>
        internal static void Pump()
        {
            if (state == State.Connecting)
            {
                Debug.LogError(connectFailure);
                DisconnectedRemotely();
                return;
            }
            if (!(connection is LocalConnectionToServer local)) return;
            Queue<QueuedMessage> queue = local.peer.toClient;
            int pending = queue.Count;
            for (int i = 0; i < pending && queue.Count > 0 && connection == local; i++)
                Deliver(queue.Dequeue());
        }

        private static void Deliver(QueuedMessage queued)
        {
            Handler handler;
            if (!handlers.TryGetValue(queued.Type, out handler))
            {
                if (reportedUnhandled.Add(queued.Type))
                    Debug.LogWarning("NetworkClient: no handler for " + queued.Type.FullName + "; the message was dropped.");
                return;
            }
            if (handler.RequireAuthentication && !connection.isAuthenticated)
            {
                Debug.LogWarning("NetworkClient: " + queued.Type.FullName +
                    " needs an authenticated connection; the message was dropped.");
                return;
            }
            try
            {
                handler.Invoke(queued.Message);
            }
            catch (Exception e)
            {
                Debug.LogError("NetworkClient: the handler for " + queued.Type.FullName + " failed: " + e);
            }
        }

        /// <summary>
        /// The client accepted the server's authentication: it becomes ready and is shown the
        /// spawned objects.
        /// </summary>
        internal static void Ready()
        {
            if (connection is LocalConnectionToServer local) NetworkServer.SetClientReady(local.peer);
        }

        /// <summary>
        /// Stops the client: its objects stop, its handlers are forgotten (the next session
        /// registers its own), and the server in this process sees the connection close.
        /// </summary>
        internal static void Shutdown()
        {
            if (state == State.Disconnected) return;
            foreach (NetworkIdentity identity in new List<NetworkIdentity>(spawned.Values))
                DespawnLocal(identity);
            spawned.Clear();
            localPlayer = null;
            LocalConnectionToServer local = connection as LocalConnectionToServer;
            connection = null;
            state = State.Disconnected;
            handlers.Clear();
            reportedUnhandled.Clear();
            if (local != null)
            {
                local.isAuthenticated = false;
                local.toServer.Clear();
                NetworkServer.DropConnection(local.peer, true);
            }
        }

        /// <summary>The client closed its own connection (a rejected login, for one).</summary>
        internal static void DisconnectedLocally()
        {
            if (OnDisconnectedInternal != null) OnDisconnectedInternal();
            else Shutdown();
        }

        /// <summary>The server closed the connection, or there was no server to connect to.</summary>
        internal static void DisconnectedRemotely()
        {
            if (state == State.Disconnected) return;
            if (OnDisconnectedInternal != null) OnDisconnectedInternal();
            else Shutdown();
        }

        //--- objects -------------------------------------------------------------------

        /// <summary>
        /// The server shows this client an object: it joins <see cref="spawned"/> and its
        /// behaviours start, with authority when this client owns it.
        /// </summary>
        internal static void SpawnLocal(NetworkIdentity identity)
        {
            if (identity == null || spawned.ContainsKey(identity.netId)) return;
            LocalConnectionToServer local = connection as LocalConnectionToServer;
            if (local == null) return;
            spawned[identity.netId] = identity;
            identity.isClient = true;
            identity.isOwned = identity.connectionToClient != null && identity.connectionToClient == local.peer;
            if (identity.isOwned && ReferenceEquals(local.peer.identity, identity))
            {
                localPlayer = identity;
                local.identity = identity;
            }
            NetworkBehaviour[] behaviours = identity.Behaviours();
            foreach (NetworkBehaviour behaviour in behaviours) Call(behaviour.OnStartClient, behaviour, "OnStartClient");
            if (!identity.isOwned) return;
            foreach (NetworkBehaviour behaviour in behaviours) Call(behaviour.OnStartAuthority, behaviour, "OnStartAuthority");
        }

        /// <summary>The server takes an object away from this client: its behaviours stop.</summary>
        internal static void DespawnLocal(NetworkIdentity identity)
        {
            if (!spawned.TryGetValue(identity.netId, out NetworkIdentity known) || !ReferenceEquals(known, identity)) return;
            foreach (NetworkBehaviour behaviour in identity.Behaviours()) Call(behaviour.OnStopClient, behaviour, "OnStopClient");
            spawned.Remove(identity.netId);
            LoseOwnership(identity);
            identity.isClient = false;
        }

        /// <summary>This client no longer owns the object.</summary>
        internal static void LoseOwnership(NetworkIdentity identity)
        {
            identity.isOwned = false;
            if (!ReferenceEquals(localPlayer, identity)) return;
            localPlayer = null;
            if (connection != null) connection.identity = null;
        }

        private static void Call(Action callback, NetworkBehaviour behaviour, string name)
        {
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogError(name + " of " + behaviour.GetType().Name + " failed: " + e);
            }
        }
    }
}
