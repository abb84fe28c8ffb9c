using Mirror;

namespace SelroVan.Net
{
    /// Transport-boundary password-gated account erase. Same
    /// posture as Delete(username,password) on AccountStore;
    /// wrong-password rejection is the safeguard against a
    /// hijacked Char screen.
    public struct AccountDeleteRequest : NetworkMessage
    {
        /// <summary>
        /// This is the only field, since the account is implied by the connection that sends it.
        /// </summary>
        public string Password;
    }

    /// Transport-boundary outcome. Success closes the
    /// connection right after the send (the server is no
    /// longer holding anything to authoritate against); the
    /// client buffers the message just like any other.
    public struct AccountDeleteResponse : NetworkMessage
    {
        /// <summary>
        /// Message is still sent with a true Success, even though the connection closes right
        /// after.
        /// </summary>
        public bool   Success;
        public string Message;
    }

    /// Transport-boundary character delete. Name is matched
    /// case-insensitively server-side; the owning account comes
    /// from the session (never from the request), so a client
    /// can't delete another player's character by name.
    public struct CharacterDeleteRequest : NetworkMessage
    {
        /// <summary>
        /// Only the name is sent. The owning account comes from the session on the server side.
        /// </summary>
        public string Name;
    }

    public struct CharacterDeleteResponse : NetworkMessage
    {
        public bool   Success;
        public string Message;
    }

    // ---- Group ---------------------------------------------------------
    // Transport-boundary GROUP ("gr") tile. Same pattern as WhoResponse:
    // the server pushes this on join and on every roster-changing
    // event; the client renders whatever was last delivered. No request
    // type — the client doesn't poll, it just subscribes.

    /// One row per autojoin group member, in join order with the
    /// leader pinned first — the same order GetGroupMembers returns,
    /// so the client renders it verbatim and the leader's pin sticks.
    public struct GroupMemberRow
    {
        /// Live network id of the member's character. The client
        /// resolves the CharacterView from this (same mechanism as a
        /// PlayerStatus message); 0 means the member is offline and
        /// there's no live view to render.
        public uint                           NetId;
        // Everything else is an offline fallback for a member with
        // no live view: name plain, bars greyed, no affects. Online
        // members ignore it.
        public string                         Name;
        public int                            Level;
        /// <summary>
        /// These are only read when NetId is 0. An online member's bars come from its live view, so
        /// stale values here are ignored.
        /// </summary>
        public int                            Health, MaxHealth;
        public int                            Mana, MaxMana;
        public int                            Stamina, MaxStamina;
        /// <summary>
        /// Only the offline fallback leaves this empty. The badge type is shared with the live
        /// view, so changing it changes this wire format.
        /// </summary>
        public SelroVan.Game.CharacterView.AffectBadge[] Affects;
    }

    public struct GroupResponse : NetworkMessage
    {
        /// <summary>
        /// Mirror does not treat null and empty arrays alike on the wire, so a disbanded group
        /// should be sent as an empty array rather than null.
        /// </summary>
        public GroupMemberRow[] Members;   // empty = group disbanded
    }

    // ---- Item mgmt ---------------------------------------------------
    // Self-only transport round-trip for the diegetic eval menu: the
    // client picks an item from the inventory UI (on ITSELF — there is
    // no cross-character target yet) and asks for its menu of
    // actions. Handle is the item's StableHandle (valid within a
    // character's loaded session until a respawn re-loads ids —
    // transport only needs to hold it for a few round-trips).

    public struct ItemMenuRequest : NetworkMessage
    {
        /// <summary>
        /// A handle that has gone stale comes back as an ItemMenuResponse with empty Rows, not as
        /// an error.
        /// </summary>
        public int Handle;
    }

    /// Mirrors SelroVan.Game.ItemMenu.RowDataFor's row payload — Label
    /// carries the POST-defaults text (price substitution,
    /// SYS_OK→Yes), so the client renders it verbatim. Magic rides
    /// along so the client can italicise to match server ownership.
    public struct ItemMenuRow
    {
        public byte   Action;
        public string Label;
        public bool   Enabled;
        public string Reason;
        public bool   Magic;
    }

    /// Empty Rows = no menu (stale handle, or an item with no verbs)
    /// — the client just doesn't open. Mirrors TrainMenuResponse.
    public struct ItemMenuResponse : NetworkMessage
    {
        /// <summary>
        /// The request's Handle is echoed here so the client can match a reply to the item it asked
        /// about.
        /// </summary>
        public int          Handle;
        public string       Title;
        public ItemMenuRow[] Rows;
    }

    /// Menu row → server dispatch. Action = the verb's id
    /// (ItemMenuRow.Action: the rules' ItemAction, 1..17).
    public struct InventoryActionRequest : NetworkMessage
    {
        public int  Handle;
        /// <summary>
        /// The id is echoed back from ItemMenuRow.Action, and the server should dispatch only rows
        /// it offered for this Handle.
        /// </summary>
        public byte Action;
    }

    // ---- Eval toolbar ------------------------------------------------
    // Transport boundary for the 16-slot item toolbar, mirroring
    // ToolbarBindSpellRequest: bind 1..16 clicked the item manager's
    // green caret off an item row while a bar was locked; slot 0
    // unbinds. (Is-item flavour of SelroVan.Game.ToolbarBindCommand.)

    public struct ToolbarBindItemRequest : NetworkMessage
    {
        /// <summary>
        /// Slot 0 unbinds and 1..16 bind, so one message covers both actions.
        /// </summary>
        public int Slot;
        public int Handle;
    }
}
