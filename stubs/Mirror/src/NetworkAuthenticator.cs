// Stand-in for Mirror, written from this tree's callers: the base of an authenticator. The
// network manager starts and stops it with the server and the client, asks it to authenticate
// each new connection on both ends, and hears its verdict through ServerAccept/ServerReject and
// ClientAccept/ClientReject.
using System;
using UnityEngine;

namespace Mirror
{
    /// <summary>
    /// Decides whether a connection may go on to use the server.
    /// </summary>
    public abstract class NetworkAuthenticator : MonoBehaviour
    {
        /// <summary>Told when the server accepts a connection.</summary>
        internal Action<NetworkConnectionToClient> ServerAuthenticated;

        /// <summary>Told when the client accepts the server.</summary>
        internal Action ClientAuthenticated;

        /// <summary>Called when the server starts.</summary>
        public virtual void OnStartServer()
        {
        }

        /// <summary>Called when the server stops.</summary>
        public virtual void OnStopServer()
        {
        }

        /// <summary>Called on the server for each new connection.</summary>
        public abstract void OnServerAuthenticate(NetworkConnectionToClient conn);

        /// <summary>Called when the client starts.</summary>
        public virtual void OnStartClient()
        {
        }

        /// <summary>Called when the client stops.</summary>
        public virtual void OnStopClient()
        {
        }

        /// <summary>Called on the client once it is connected.</summary>
        public abstract void OnClientAuthenticate();

        /// <summary>The server accepts the connection: its messages reach every handler from now on.</summary>
        protected void ServerAccept(NetworkConnectionToClient conn)
        {
            if (conn == null) return;
            conn.isAuthenticated = true;
            ServerAuthenticated?.Invoke(conn);
        }

        /// <summary>The server refuses the connection and closes it once what it was sent is out.</summary>
        protected void ServerReject(NetworkConnectionToClient conn)
        {
            if (conn == null) return;
            conn.isAuthenticated = false;
            conn.Disconnect();
        }

        /// <summary>The client accepts the server: it becomes ready and is shown the world.</summary>
        protected void ClientAccept()
        {
            if (NetworkClient.connection == null) return;
            NetworkClient.connection.isAuthenticated = true;
            ClientAuthenticated?.Invoke();
        }

        /// <summary>The client gives up on the server and disconnects.</summary>
        protected void ClientReject()
        {
            if (NetworkClient.connection == null) return;
            NetworkClient.connection.isAuthenticated = false;
            NetworkClient.connection.Disconnect();
        }
    }
}
