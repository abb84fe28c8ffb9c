using System;
using System.Collections;
using System.Collections.Generic;
using SelroVan.Persistence;
using Mirror;
using UnityEngine;

namespace SelroVan.Net
{
    /// <summary>
    /// Login over the wire: pick an account name and password and you are in.
    /// </summary>
    public class AccountAuthenticator : NetworkAuthenticator
    {
        /// <summary>
        /// The server's account store. Null on a client-only instance, where
        /// login is answered by the server instead.
        /// </summary>
        public IStore Store { get; set; }

        /// <summary>
        /// The same words for a bad password and an unknown account.
        /// </summary>
        private const string LoginFailedMessage = "Account name or password is incorrect.";

        /// <summary>
        /// Shown to players that are out of date. Points at the download page
        /// when one is set.
        /// </summary>
        private string UpgradeMessage(string reason)
        {
            // Whitespace around the URL is trimmed, and a URL of only whitespace counts as unset.
            return string.IsNullOrWhiteSpace(DownloadUrl)
                ? reason + " Please update to the current version."
                : reason + " Get the current version at " + DownloadUrl.Trim();
        }

        /// <summary>
        /// May a stranger create accounts simply by connecting?
        /// </summary>
        public bool AllowRegistration { get; set; } = true;

        /// <summary>Client side values typed into the UI.</summary>
        public string ClientAccount = "";
        public string ClientPassword = "";

        /// <summary>
        /// The account each connection logged in as, recorded at the moment
        /// of login. Kept server side.
        /// </summary>
        public static readonly Dictionary<int, string> AccountByConnection = new Dictionary<int, string>();

        public override void OnStartServer()
        {
            // The false argument lets the handler run before the connection is authenticated,
            // which it must, since this message is what authenticates it.
            NetworkServer.RegisterHandler<LoginRequest>(OnLoginRequest, false);
        }

        public override void OnStopServer()
        {
            NetworkServer.UnregisterHandler<LoginRequest>();
            // The map is static, so it outlives this component; clearing on stop keeps stale
            // connection ids from a previous run out of the next one.
            AccountByConnection.Clear();
        }

        public override void OnServerAuthenticate(NetworkConnectionToClient conn)
        {
            // All the work happens when the login message arrives, because
            // that is when there are credentials to check.
        }

        private void OnLoginRequest(NetworkConnectionToClient conn, LoginRequest message)
        {
            // A second request on an authenticated connection is refused rather than allowed to
            // switch accounts.
            if (conn.isAuthenticated)
            {
                Reject(conn, "Already logged in.");
                return;
            }
            if (Store == null)
            {
                // Persistence failed to open; there is nowhere to check
                // against and no honest way to accept anyone.
                Debug.LogError("[SelroVan] Login attempted with no store. The server started without persistence.");
                Reject(conn, "The server is not ready. Try again shortly.");
                return;
            }

            // A client that cannot report a protocol at all gets the upgrade message rather than
            // the generic failure, since it is most likely an older build.
            if (!SelroVan.Rules.ClientVersionLine.TryReadProtocol(message.ClientVersion, out int clientProtocol))
            {
                Reject(conn, UpgradeMessage("Your game is too old to say what version it is."));
                return;
            }
            // Both sides must agree on protocol 1; the client encodes the same number in
            // OnClientAuthenticate. Changing one without the other turns every client away.
            if (clientProtocol != SessionProtocol.Version)
            {
                Reject(conn, UpgradeMessage(string.Format(
                    "Your game speaks version {0}; this server speaks {1}.",
                    clientProtocol, SessionProtocol.Version)));
                return;
            }

            // The log line below carries the account name as typed but only the password's length,
            // never its text. A null password counts as length 0.
            if (!IsPlausible(message.Account, message.Password))
            {
                Reject(conn, LoginFailedMessage,
                    "credentials failed the shape checks (account='" + message.Account + "', "
                    + "password length=" + (message.Password?.Length ?? 0) + ")");
                return;
            }

            // The ban list is checked before the account lookup, because a banned
            // account may not even exist yet and a banned connection never logs in
            // at all.
            var ban = SelroVan.Rules.Admin.BanList.Catches(
                message.Account, conn == null ? "" : conn.address, DateTime.UtcNow);
            if (ban != null)
            {
                Reject(conn, SelroVan.Rules.Admin.BanVerb.Notice(ban),
                    "banned: " + ban.Kind + " '" + ban.Subject + "' set by " + ban.SetBy);
                return;
            }

            // Runs only after the version, shape and ban checks pass, so a banned or malformed
            // name never reaches the store or creates a row.
            if (Store.Accounts.TryLoad(message.Account, out var account))
            {
                if (account.Banned)
                {
                    Reject(conn, "This account is banned.");
                    return;
                }
                if (!PasswordHasher.Verify(message.Password, account.PasswordHash))
                {
                    Reject(conn, LoginFailedMessage,
                        "wrong password for existing account '" + message.Account + "'");
                    return;
                }
                // Quietly move the row onto the current cost as people come
                // and go, instead of leaving the old hashes behind.
                if (PasswordHasher.NeedsRehash(account.PasswordHash, 210000))
                    account.PasswordHash = PasswordHasher.Hash(message.Password, 210000);

                account.LastLogin = DateTime.UtcNow;
                Store.Accounts.Save(account);
            }
            else
            {
                // An unknown name with sign-ups closed gets the same words as a wrong password, so
                // a refusal does not reveal whether an account exists.
                if (!AllowRegistration)
                {
                    Reject(conn, LoginFailedMessage,
                        "account '" + message.Account + "' does not exist and registration is disabled");
                    return;
                }
                // First login for this name creates it. Whoever has the
                // password owns the account from then on.
                var created = new AccountRecord
                {
                    Name = message.Account,
                    PasswordHash = PasswordHasher.Hash(message.Password, 210000),
                    Created = DateTime.UtcNow,
                    LastLogin = DateTime.UtcNow,
                    Banned = false
                };
                Store.Accounts.Save(created);
                Debug.Log("[SelroVan] Created account '" + created.Name + "'.");
                account = created;
            }

            Accept(conn, account.Name);
        }

        private static bool IsPlausible(string account, string password)
            => SelroVan.Rules.AccountRules.IsPlausible(account, password);

        private void Accept(NetworkConnectionToClient conn, string accountName)
        {
            // Recorded before ServerAccept so that anything running on acceptance can already look
            // the account up. Nothing here removes the entry on disconnect except
            // Forget, so callers must call it when a connection goes away.
            AccountByConnection[conn.connectionId] = accountName;
            conn.Send(new LoginResponse { Success = true, Message = "" });
            ServerAccept(conn);
        }

        private void Reject(NetworkConnectionToClient conn, string reasonForPlayer,
                            string reasonForLog = null)
        {
            // The log gets the detailed reason when there is one; the player
            // gets the wording meant for them.
            Debug.Log("[SelroVan] Refused login from " + Describe(conn) + ": "
                      + (reasonForLog ?? reasonForPlayer));
            // The response is sent before ServerReject so the player still receives the reason
            // before the connection is dropped; the drop waits a frame so the queued response is flushed.
            conn.Send(new LoginResponse { Success = false, Message = reasonForPlayer });
            StartCoroutine(RejectNextFrame(conn));
        }

        private IEnumerator RejectNextFrame(NetworkConnectionToClient conn)
        {
            yield return null;
            ServerReject(conn);
        }

        private static string Describe(NetworkConnectionToClient conn)
        {
            // Falls back to the connection id when there is no address, and to "?" when there is
            // no connection.
            return conn == null ? "?" : (conn.address ?? conn.connectionId.ToString());
        }

        /// <summary>The account a connection logged in as, if it did.</summary>
        public static string AccountFor(NetworkConnectionToClient conn)
        {
            return conn != null && AccountByConnection.TryGetValue(conn.connectionId, out var name)
                ? name : null;
        }

        /// <summary>Forget a connection.</summary>
        public static void Forget(NetworkConnectionToClient conn)
        {
            if (conn != null) AccountByConnection.Remove(conn.connectionId);
        }

        public override void OnStartClient()
        {
            // Registered with false for the same reason: the answer arrives before the client
            // counts as authenticated.
            NetworkClient.RegisterHandler<LoginResponse>(OnLoginResponse, false);
        }

        public override void OnStopClient()
        {
            NetworkClient.UnregisterHandler<LoginResponse>();
        }

        public override void OnClientAuthenticate()
        {
            NetworkClient.Send(new LoginRequest
            {
                Account = ClientAccount,
                Password = ClientPassword,
                ClientVersion = SelroVan.Rules.ClientVersionLine.Encode(
                    SessionProtocol.Version, Application.version)
            });
        }

        /// <summary>
        /// Raised on the client when the server answers the login.
        /// </summary>
        public event Action<LoginResponse> LoginCompleted;

        [Tooltip("Shown to clients that are turned away for being out of date.")]
        public string DownloadUrl = "";

        private void OnLoginResponse(LoginResponse message)
        {
            // Listeners hear the result before ClientAccept or ClientReject change the connection
            // state.
            LoginCompleted?.Invoke(message);
            if (message.Success) ClientAccept();
            else ClientReject();
        }
    }
}
