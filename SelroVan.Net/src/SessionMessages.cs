using System;
using Mirror;

namespace SelroVan.Net
{
    /// <summary>
    /// Wire types for the first section of the thin-client session protocol
    /// (see `docs/thin-client-architecture.md` §5): login, the character list, and
    /// character creation. This is the C# port of `server/node-mirror/protocol.js` —
    /// the existing Node host and Mirror clients speak it unchanged, so a Unity
    /// client can log in to the .NET server exactly as it does to the Node one.
    /// </summary>
    /// <remarks>
    /// Mirror's weaver serialises message structs, <c>struct[]</c> arrays, strings, and
    /// the common numeric types automatically (<c>GeneratedNetworkCode</c> is emitted at
    /// build time by Mirror's weaver, which scans each referencing assembly for
    /// <c>NetworkMessage</c> types). <c>SelroVan.Net</c> is referenced by both the server
    /// and the client, so a message every process needs belongs here.
    /// </remarks>
    public static class SessionProtocol
    {
        /// <summary>Bumped when the wire protocol changes.</summary>
        public const int Version = 1;
    }

    /// <summary>
    /// Sent by the client to open a session; the server replies with a LoginResponse.
    /// </summary>
    public struct LoginRequest : NetworkMessage
    {
        /// <summary>
        /// Strings are serialised as-is by Mirror, so the password crosses the wire in whatever
        /// form the transport carries it.
        /// </summary>
        public string Account;
        public string Password;
        /// <summary>The client's <see cref="SessionProtocol.Version"/>; the server rejects a mismatch.</summary>
        public string ClientVersion;
    }

    public struct LoginResponse : NetworkMessage
    {
        /// <summary>
        /// Message is only meaningful when this is false.
        /// </summary>
        public bool Success;
        /// <summary>A player-facing reason when <see cref="Success"/> is false, e.g. a login ban.</summary>
        public string Message;
    }

    /// <summary>
    /// Asks for the account's roster; the server answers with a CharacterListResponse. The
    /// account comes from the connection, so the request carries nothing.
    /// </summary>
    public struct CharacterListRequest : NetworkMessage
    {
    }

    /// <summary>
    /// Plain struct rather than a message: it travels only inside CharacterListResponse.Characters,
    /// which Mirror serialises as a struct array.
    /// </summary>
    public struct CharacterSummary
    {
        public string Name;
        public string Class;
        public string Race;
        public int Level;
    }

    /// <summary>
    /// A client compares Characters.Length with MaxCharacters to decide whether creation is
    /// possible.
    /// </summary>
    public struct CharacterListResponse : NetworkMessage
    {
        public CharacterSummary[] Characters;
        /// <summary>The account's character cap — lets a client gate its New button.</summary>
        public int MaxCharacters;
    }

    /// <summary>
    /// Characters are picked by name, so the name is the identifier on the wire.
    /// </summary>
    public struct CharacterSelectRequest : NetworkMessage
    {
        public string Name;
    }

    /// <summary>
    /// Sent only on failure; a successful select needs no reply of this type.
    /// </summary>
    public struct CharacterSelectFailed : NetworkMessage
    {
        /// <summary>"Character already logged in" when the character is online under another account.</summary>
        public string Message;
    }

    /// <summary>
    /// Message carries the player-facing reason when Success is false.
    /// </summary>
    public struct CharacterCreateResponse : NetworkMessage
    {
        public bool Success;
        public string Message;
    }
}
