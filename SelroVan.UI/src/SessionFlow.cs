using System;
using SelroVan.Net;
using Mirror;
using UnityEngine;

namespace SelroVan.UI
{
    /// <summary>
    /// The client's way from sign-in to the world. Once the login is accepted it asks for the
    /// account's roster; with a character named on the command line it selects that one, or
    /// creates it from the class and race given there first and then selects it. A refused
    /// selection or creation is shown on the console. Leaving the world brings the roster back,
    /// which is listed on the console rather than chosen from again.
    /// </summary>
    public class SessionFlow : MonoBehaviour, IClientSession
    {
        private ConsoleWindow console;
        private AccountAuthenticator listening;

        /// <summary>Whether this session still has to choose the named character.</summary>
        private bool choosing;

        /// <summary>Whether this session has already asked for the named character to be made.</summary>
        private bool created;

        /// <summary>Builds the flow under the parent, saying what it has to say on the console.</summary>
        public static SessionFlow Build(Transform parent, ConsoleWindow console)
        {
            var go = new GameObject("Session Flow");
            go.transform.SetParent(parent, false);
            var flow = go.AddComponent<SessionFlow>();
            flow.console = console;
            return flow;
        }

        /// <summary>The scene's network manager, or null while there is none.</summary>
        private static SelroVanNetworkManager Manager
        {
            get
            {
                SelroVanNetworkManager[] found = FindObjectsByType<SelroVanNetworkManager>(FindObjectsSortMode.None);
                return found.Length > 0 ? found[0] : null;
            }
        }

        private void OnEnable() => BeginSession();

        private void OnDisable()
        {
            Unhook();
            if (NetworkClient.active)
            {
                NetworkClient.UnregisterHandler<CharacterListResponse>();
                NetworkClient.UnregisterHandler<CharacterCreateResponse>();
                NetworkClient.UnregisterHandler<CharacterSelectFailed>();
            }
        }

        /// <summary>Listens for this session's login and roster, starting over from the roster.</summary>
        public void BeginSession()
        {
            NetworkClient.ReplaceHandler<CharacterListResponse>(OnRoster, false);
            NetworkClient.ReplaceHandler<CharacterCreateResponse>(OnCreated, false);
            NetworkClient.ReplaceHandler<CharacterSelectFailed>(OnSelectFailed, false);

            // The authenticator is looked up afresh, since a new session may come with a new
            // manager.
            Unhook();
            Hook();

            var manager = Manager;
            choosing = manager != null && manager.AutoSelectCharacterRequested
                && !String.IsNullOrEmpty(manager.AutoCharacter);
            created = false;
        }

        private void Update()
        {
            // A manager made after this component is found here, before any login can complete.
            if (listening == null) Hook();
        }

        /// <summary>Listens to the manager's authenticator; one handler at most is kept on it.</summary>
        private void Hook()
        {
            var manager = Manager;
            listening = manager != null ? manager.authenticator as AccountAuthenticator : null;
            if (listening != null) listening.LoginCompleted += OnLogin;
            // The command line is read once the manager is there to read it from.
            if (listening != null && !created && manager.AutoSelectCharacterRequested
                && !String.IsNullOrEmpty(manager.AutoCharacter)) choosing = true;
        }

        private void Unhook()
        {
            if (listening != null) listening.LoginCompleted -= OnLogin;
            listening = null;
        }

        private void OnLogin(LoginResponse response)
        {
            if (!response.Success)
            {
                Say(String.IsNullOrEmpty(response.Message) ? "The login was refused." : response.Message);
                return;
            }
            NetworkClient.Send(new CharacterListRequest());
        }

        private void OnRoster(CharacterListResponse roster)
        {
            CharacterSummary[] characters = roster.Characters ?? Array.Empty<CharacterSummary>();
            var manager = Manager;
            if (!choosing || manager == null)
            {
                Say(Listing(characters));
                return;
            }

            string wanted = manager.AutoCharacter;
            foreach (CharacterSummary character in characters)
            {
                if (!String.Equals(character.Name, wanted, StringComparison.OrdinalIgnoreCase)) continue;
                // Chosen once a session: a later roster, as after `quit`, is only listed.
                choosing = false;
                NetworkClient.Send(new CharacterSelectRequest { Name = character.Name });
                return;
            }

            // Made only once: the server sends the roster again after a creation, and a name
            // still missing from it then is not asked for twice.
            if (created)
            {
                choosing = false;
                Say(Listing(characters));
                return;
            }
            created = true;
            Say("Creating " + wanted + ".");
            NetworkClient.Send(new CharacterCreateRequest
            {
                Name = wanted,
                Class = manager.AutoClass,
                Race = manager.AutoRace
            });
        }

        private void OnCreated(CharacterCreateResponse response)
        {
            // A success is followed by the roster, which selects the new character.
            if (response.Success) return;
            choosing = false;
            Say("The character was not created: " + response.Message);
        }

        private void OnSelectFailed(CharacterSelectFailed failure)
        {
            Say(failure.Message);
        }

        private static string Listing(CharacterSummary[] characters)
        {
            if (characters.Length == 0) return "This account has no characters.";
            var names = new string[characters.Length];
            for (int i = 0; i < characters.Length; i++)
                names[i] = characters[i].Name + " (level " + characters[i].Level + " " + characters[i].Race
                    + " " + characters[i].Class + ")";
            return "Your characters: " + String.Join(", ", names) + ".";
        }

        private void Say(string line)
        {
            if (console != null) console.Print(line);
        }
    }
}
