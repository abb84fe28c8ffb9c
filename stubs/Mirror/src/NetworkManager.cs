// Stand-in for Mirror, written from this tree's callers: the component that starts and stops the
// server and the client, wires the authenticator to them, and once a frame (LateUpdate) pumps
// the messages waiting in every connection to their handlers. A host is a server with a client
// connected to it in the same process.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    /// <summary>
    /// Starts and stops the server and the client, and carries their settings.
    /// </summary>
    public class NetworkManager : MonoBehaviour
    {
        /// <summary>How many clients the server lets in at once.</summary>
        public int maxConnections = 100;

        /// <summary>The server a client connects to.</summary>
        public string networkAddress = "localhost";

        /// <summary>The object each player is given.</summary>
        public GameObject playerPrefab;

        /// <summary>The other objects the server may spawn.</summary>
        public List<GameObject> spawnPrefabs = new List<GameObject>();

        /// <summary>Checks each connection before it may use the server; none lets everyone in.</summary>
        public NetworkAuthenticator authenticator;

        /// <summary>The transport; the manager's own when none is set.</summary>
        public Transport transport;

        /// <summary>Finds the transport on the manager's object when none was set.</summary>
        public virtual void Awake()
        {
            if (transport == null) transport = GetComponent<Transport>();
        }

        /// <summary>Called before the first frame.</summary>
        public virtual void Start()
        {
        }

        /// <summary>Called every frame.</summary>
        public virtual void Update()
        {
        }

        /// <summary>
        /// After every script's Update: the messages the clients sent reach the server's
        /// handlers, the server's answers reach the client's, and connections asked to close are
        /// closed.
        /// </summary>
        public virtual void LateUpdate()
        {
            if (NetworkServer.active) NetworkServer.Pump();
            if (NetworkClient.active) NetworkClient.Pump();
            if (NetworkServer.active) NetworkServer.FinishDisconnects();
        }

        /// <summary>The client and the server stop with the application.</summary>
        public virtual void OnApplicationQuit()
        {
            if (NetworkClient.active) StopClient();
            if (NetworkServer.active) StopServer();
        }

        /// <summary>Lets go of the server's and the client's callbacks when this manager goes.</summary>
        public virtual void OnDestroy()
        {
            if (NetworkServer.OnConnectedInternal == ServerConnected) NetworkServer.OnConnectedInternal = null;
            if (NetworkServer.OnDisconnectedInternal == OnServerDisconnect) NetworkServer.OnDisconnectedInternal = null;
            if (NetworkClient.OnDisconnectedInternal == StopClient) NetworkClient.OnDisconnectedInternal = null;
        }

        private ushort Port()
        {
            return transport != null ? transport.Port : (ushort)0;
        }

        //--- server --------------------------------------------------------------------

        /// <summary>Starts the server: the authenticator's, then this manager's OnStartServer.</summary>
        public void StartServer()
        {
            if (NetworkServer.active)
            {
                Debug.LogWarning("The server is already running.");
                return;
            }
            NetworkServer.OnConnectedInternal = ServerConnected;
            NetworkServer.OnDisconnectedInternal = OnServerDisconnect;
            NetworkServer.Listen(maxConnections);
            if (authenticator != null)
            {
                authenticator.ServerAuthenticated = ServerAuthenticated;
                authenticator.OnStartServer();
            }
            OnStartServer();
        }

        /// <summary>
        /// Stops the server: this manager's and the authenticator's OnStopServer, then every
        /// connection closes and every spawned object goes.
        /// </summary>
        public void StopServer()
        {
            if (!NetworkServer.active) return;
            try
            {
                OnStopServer();
                if (authenticator != null) authenticator.OnStopServer();
            }
            finally
            {
                NetworkServer.Shutdown();
            }
        }

        /// <summary>Called when the server has started.</summary>
        public virtual void OnStartServer()
        {
        }

        /// <summary>Called when the server is stopping, before its connections close.</summary>
        public virtual void OnStopServer()
        {
        }

        /// <summary>Called when a client's connection is gone: its player and its other objects are destroyed.</summary>
        public virtual void OnServerDisconnect(NetworkConnectionToClient conn)
        {
            NetworkServer.DestroyPlayerForConnection(conn);
        }

        private void ServerConnected(NetworkConnectionToClient conn)
        {
            if (authenticator != null) authenticator.OnServerAuthenticate(conn);
            else ServerAuthenticated(conn);
        }

        private void ServerAuthenticated(NetworkConnectionToClient conn)
        {
            conn.isAuthenticated = true;
        }

        //--- client --------------------------------------------------------------------

        /// <summary>
        /// Starts the client and connects it to <see cref="networkAddress"/>. Only a server in
        /// this process can be reached; otherwise the next frame reports that the client could
        /// not connect, and it stops.
        /// </summary>
        public void StartClient()
        {
            if (NetworkClient.active)
            {
                Debug.LogWarning("The client is already running.");
                return;
            }
            NetworkClient.OnDisconnectedInternal = StopClient;
            if (authenticator != null)
            {
                authenticator.ClientAuthenticated = ClientAuthenticated;
                authenticator.OnStartClient();
            }
            NetworkClient.Connect(networkAddress, Port());
            if (!NetworkClient.isConnected) return;
            if (authenticator != null) authenticator.OnClientAuthenticate();
            else ClientAuthenticated();
        }

        /// <summary>Starts the server, then a client connected to it in this process.</summary>
        public void StartHost()
        {
            StartServer();
            StartClient();
        }

        /// <summary>Stops the client; the server in this process sees its connection close.</summary>
        public void StopClient()
        {
            if (!NetworkClient.active) return;
            NetworkClient.Shutdown();
            if (authenticator != null) authenticator.OnStopClient();
        }

        private void ClientAuthenticated()
        {
            NetworkClient.connection.isAuthenticated = true;
            NetworkClient.Ready();
        }
    }
}
