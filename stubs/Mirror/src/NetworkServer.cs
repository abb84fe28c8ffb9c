// Stand-in for Mirror, written from this tree's callers: the server side of host mode. It keeps
// the connections and the spawned objects, routes each client message to the handler registered
// for its type (dropping it while the connection is not authenticated, when the handler asks for
// that), and rebuilds who observes what through the interest manager in the scene.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    /// <summary>
    /// The server: its connections, its spawned objects and its message handlers.
    /// </summary>
    public static class NetworkServer
    {
        /// <summary>A registered handler and whether it needs an authenticated connection.</summary>
        private struct Handler
        {
            public Action<NetworkConnectionToClient, object> Invoke;
            public bool RequireAuthentication;
        }

        private static readonly Dictionary<Type, Handler> handlers = new Dictionary<Type, Handler>();
        private static readonly HashSet<Type> reportedUnhandled = new HashSet<Type>();
        private static uint nextNetId = 1;
        private static int maxConnections;

        /// <summary>The interest manager in the scene, or null when every ready connection sees everything.</summary>
        internal static SpatialHashingInterestManagement aoi;

        /// <summary>Told when a client connects (the manager starts its authentication).</summary>
        internal static Action<NetworkConnectionToClient> OnConnectedInternal;

        /// <summary>Told when a client's connection is gone.</summary>
        internal static Action<NetworkConnectionToClient> OnDisconnectedInternal;

        /// <summary>Whether the server is running.</summary>
        public static bool active { get; private set; }

        /// <summary>The open connections, by connection id.</summary>
        public static readonly Dictionary<int, NetworkConnectionToClient> connections =
            new Dictionary<int, NetworkConnectionToClient>();

        /// <summary>The spawned objects, by net id.</summary>
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();

        /// <summary>Starts the server.</summary>
        internal static void Listen(int maximum)
        {
            maxConnections = maximum;
            active = true;
        }

        /// <summary>
        /// Stops the server: every connection is closed, every spawned object destroyed, and the
        /// handlers forgotten (a later server registers its own).
        /// </summary>
        internal static void Shutdown()
        {
            if (!active) return;
            foreach (NetworkConnectionToClient conn in new List<NetworkConnectionToClient>(connections.Values))
                DropConnection(conn, false);
            foreach (NetworkIdentity identity in new List<NetworkIdentity>(spawned.Values))
            {
                if (identity == null) continue;
                Despawn(identity);
                UnityEngine.Object.Destroy(identity.gameObject);
            }
            spawned.Clear();
            handlers.Clear();
            reportedUnhandled.Clear();
            active = false;
        }

        //--- handlers ------------------------------------------------------------------

        /// <summary>Registers the handler for a message type, replacing any there was.</summary>
        public static void RegisterHandler<T>(Action<NetworkConnectionToClient, T> handler, bool requireAuthentication = true)
            where T : struct, NetworkMessage
        {
            if (handlers.ContainsKey(typeof(T)))
                Debug.LogWarning("NetworkServer.RegisterHandler replacing the handler for " + typeof(T).FullName +
                    ". Use ReplaceHandler to replace one on purpose.");
            Set(handler, requireAuthentication);
        }

        /// <summary>Registers the handler for a message type, replacing any there was.</summary>
        public static void ReplaceHandler<T>(Action<NetworkConnectionToClient, T> handler, bool requireAuthentication = true)
            where T : struct, NetworkMessage
        {
            Set(handler, requireAuthentication);
        }

        private static void Set<T>(Action<NetworkConnectionToClient, T> handler, bool requireAuthentication)
        {
            handlers[typeof(T)] = new Handler
            {
                Invoke = (conn, message) => handler(conn, (T)message),
                RequireAuthentication = requireAuthentication
            };
        }

        /// <summary>Removes the handler for a message type; false when there was none.</summary>
        public static bool UnregisterHandler<T>() where T : struct, NetworkMessage
        {
            return handlers.Remove(typeof(T));
        }

        //--- connections ---------------------------------------------------------------

        /// <summary>
        /// A client in this process connects. Null when the server is not running or full.
        /// </summary>
        internal static NetworkConnectionToClient ConnectLocalClient()
        {
            if (!active || connections.Count >= maxConnections) return null;
            var conn = new NetworkConnectionToClient(0, "localhost");
            connections[conn.connectionId] = conn;
            conn.peer = new LocalConnectionToServer(conn);
            OnConnectedInternal?.Invoke(conn);
            return conn;
        }

        /// <summary>
        /// Closes a connection now: it leaves <see cref="connections"/> and every object's
        /// observers, the manager hears of it when *notify* is set, and a client in this process
        /// on the other end is disconnected too.
        /// </summary>
        internal static void DropConnection(NetworkConnectionToClient conn, bool notify)
        {
            if (conn == null || !connections.Remove(conn.connectionId)) return;
            conn.isAuthenticated = false;
            conn.isReady = false;
            conn.disconnectRequested = false;
            conn.toClient.Clear();
            foreach (NetworkIdentity identity in spawned.Values)
            {
                if (identity != null) identity.observers.Remove(conn.connectionId);
            }
            if (notify)
            {
                if (OnDisconnectedInternal != null) OnDisconnectedInternal(conn);
                else DestroyPlayerForConnection(conn);
            }
            if (conn.peer != null && NetworkClient.connection == conn.peer) NetworkClient.DisconnectedRemotely();
        }

        /// <summary>Destroys the player and every other object a connection owns.</summary>
        internal static void DestroyPlayerForConnection(NetworkConnectionToClient conn)
        {
            foreach (NetworkIdentity identity in new List<NetworkIdentity>(spawned.Values))
            {
                if (identity != null && identity.connectionToClient == conn) Destroy(identity.gameObject);
            }
            if (conn.identity != null) Destroy(conn.identity.gameObject);
            conn.identity = null;
        }

        /// <summary>
        /// The client on this connection is ready: it starts observing what the interest manager
        /// lets it see, and the client in this process receives every spawned object.
        /// </summary>
        internal static void SetClientReady(NetworkConnectionToClient conn)
        {
            if (conn == null || conn.isReady || !connections.ContainsKey(conn.connectionId)) return;
            conn.isReady = true;
            foreach (NetworkIdentity identity in new List<NetworkIdentity>(spawned.Values))
            {
                if (identity == null) continue;
                if (aoi == null || identity.connectionToClient == conn || aoi.OnCheckObserver(identity, conn))
                    identity.observers[conn.connectionId] = conn;
                if (NetworkClient.connection == conn.peer) NetworkClient.SpawnLocal(identity);
            }
        }

        /// <summary>
        /// Delivers, in order, the messages the clients had sent when the pump began. A message
        /// whose handler needs authentication is dropped while its connection is not
        /// authenticated; one with no handler is dropped with a warning.
        /// </summary>
        internal static void Pump()
        {
            foreach (NetworkConnectionToClient conn in new List<NetworkConnectionToClient>(connections.Values))
            {
                if (conn.peer == null) continue;
                int pending = conn.peer.toServer.Count;
                for (int i = 0; i < pending && conn.peer.toServer.Count > 0; i++)
                {
                    QueuedMessage queued = conn.peer.toServer.Dequeue();
                    if (!connections.ContainsKey(conn.connectionId) || conn.disconnectRequested) break;
                    Deliver(conn, queued);
                }
            }
        }

        private static void Deliver(NetworkConnectionToClient conn, QueuedMessage queued)
        {
            Handler handler;
            if (!handlers.TryGetValue(queued.Type, out handler))
            {
                if (reportedUnhandled.Add(queued.Type))
                    Debug.LogWarning("NetworkServer: no handler for " + queued.Type.FullName + " from " + conn +
                        "; the message was dropped.");
                return;
            }
            if (handler.RequireAuthentication && !conn.isAuthenticated)
            {
                Debug.LogWarning("NetworkServer: " + queued.Type.FullName + " from " + conn +
                    " needs an authenticated connection; the message was dropped.");
                return;
            }
            try
            {
                handler.Invoke(conn, queued.Message);
            }
            catch (Exception e)
            {
                Debug.LogError("NetworkServer: the handler for " + queued.Type.FullName + " failed: " + e);
            }
        }

        /// <summary>Closes the connections whose <see cref="NetworkConnectionToClient.Disconnect"/> was called.</summary>
        internal static void FinishDisconnects()
        {
            foreach (NetworkConnectionToClient conn in new List<NetworkConnectionToClient>(connections.Values))
            {
                if (conn.disconnectRequested) DropConnection(conn, true);
            }
        }

        /// <summary>Queues a message for every connection.</summary>
        public static void SendToAll<T>(T message, int channelId = Channels.Reliable) where T : struct, NetworkMessage
        {
            if (!active) return;
            int sent = 0;
            foreach (NetworkConnectionToClient conn in connections.Values)
            {
                if (conn.disconnectRequested) continue;
                conn.toClient.Enqueue(new QueuedMessage { Type = typeof(T), Message = message, Channel = channelId });
                sent++;
            }
            NetworkDiagnostics.OnSend(message, sent);
        }

        //--- objects -------------------------------------------------------------------

        /// <summary>
        /// Gives an object a net id and makes it known to every ready client. The object needs a
        /// <see cref="NetworkIdentity"/>.
        /// </summary>
        public static void Spawn(GameObject obj)
        {
            SpawnObject(obj, null);
        }

        private static bool SpawnObject(GameObject obj, NetworkConnectionToClient owner)
        {
            if (obj == null) return false;
            if (!active)
            {
                Debug.LogError("NetworkServer.Spawn: " + obj.name + " was not spawned, the server is not active.");
                return false;
            }
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                Debug.LogError("NetworkServer.Spawn: " + obj.name + " has no NetworkIdentity.");
                return false;
            }
            if (identity.netId != 0 && spawned.TryGetValue(identity.netId, out NetworkIdentity known) && known == identity)
            {
                Debug.LogWarning("NetworkServer.Spawn: " + obj.name + " is already spawned.");
                return false;
            }
            identity.ResetState();
            identity.netId = nextNetId++;
            identity.isServer = true;
            identity.connectionToClient = owner;
            spawned[identity.netId] = identity;
            RebuildObservers(identity, true);
            if (NetworkClient.connection is LocalConnectionToServer local && local.peer.isReady)
                NetworkClient.SpawnLocal(identity);
            return true;
        }

        /// <summary>
        /// Makes the object the connection's player and spawns it, owned by that connection.
        /// False when the object has no identity or the connection already has a player.
        /// </summary>
        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            if (conn == null || player == null) return false;
            NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                Debug.LogError("NetworkServer.AddPlayerForConnection: " + player.name + " has no NetworkIdentity.");
                return false;
            }
            if (conn.identity != null)
            {
                Debug.LogWarning("NetworkServer.AddPlayerForConnection: " + conn + " already has a player.");
                return false;
            }
            conn.identity = identity;
            if (SpawnObject(player, conn)) return true;
            conn.identity = null;
            return false;
        }

        /// <summary>
        /// Takes the player away from its connection, destroying it when *destroyServerObject*
        /// is set, otherwise leaving it in the world without an owner.
        /// </summary>
        public static void RemovePlayerForConnection(NetworkConnectionToClient conn, bool destroyServerObject)
        {
            if (conn == null || conn.identity == null) return;
            NetworkIdentity identity = conn.identity;
            conn.identity = null;
            if (destroyServerObject)
            {
                Destroy(identity.gameObject);
                return;
            }
            identity.connectionToClient = null;
            NetworkClient.LoseOwnership(identity);
        }

        /// <summary>
        /// Takes an object out of the spawned set on the server and every client, then destroys it.
        /// </summary>
        public static void Destroy(GameObject obj)
        {
            if (obj == null) return;
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity != null) Despawn(identity);
            UnityEngine.Object.Destroy(obj);
        }

        /// <summary>
        /// Takes a spawned identity out of the spawned sets and its owner's hands. Also run when
        /// the engine destroys a spawned object directly.
        /// </summary>
        internal static void Despawn(NetworkIdentity identity)
        {
            if (identity.netId == 0 || !spawned.TryGetValue(identity.netId, out NetworkIdentity known) ||
                !ReferenceEquals(known, identity))
                return;
            NetworkClient.DespawnLocal(identity);
            spawned.Remove(identity.netId);
            identity.observers.Clear();
            NetworkConnectionToClient owner = identity.connectionToClient;
            if (owner != null && ReferenceEquals(owner.identity, identity)) owner.identity = null;
            identity.isServer = false;
        }

        /// <summary>
        /// Works out again which ready connections observe the object: the interest manager's
        /// choice when there is one, every ready connection otherwise, and always its owner.
        /// </summary>
        public static void RebuildObservers(NetworkIdentity identity, bool initialize)
        {
            if (identity == null || !active) return;
            var next = new HashSet<NetworkConnectionToClient>();
            if (aoi != null)
            {
                aoi.OnRebuildObservers(identity, next);
            }
            else
            {
                foreach (NetworkConnectionToClient conn in connections.Values)
                {
                    if (conn.isReady) next.Add(conn);
                }
            }
            NetworkConnectionToClient owner = identity.connectionToClient;
            if (owner != null && owner.isReady) next.Add(owner);

            identity.observers.Clear();
            foreach (NetworkConnectionToClient conn in next)
            {
                if (conn != null && conn.isReady && connections.ContainsKey(conn.connectionId))
                    identity.observers[conn.connectionId] = conn;
            }
        }
    }
}
