using Mirror;

namespace SelroVan.Game
{
    /// <summary>
    /// Which slot a showable item is worn in. These integers travel on the wire, so
    /// the order is fixed.
    /// </summary>
    public enum ShowableSlot
    {
        /// <summary>
        /// The default value of a new struct, so an unset slot reads as None.
        /// </summary>
        None = 0,

        /// <summary>Headwear.</summary>
        Head = 1,

        /// <summary>One body slot.</summary>
        Chest = 2,
    }

    /// <summary>
    /// A line of floating text shown over a networked object. Mirror serialises a
    /// plain struct natively, so no hand-written NetworkReader/NetworkWriter pair is
    /// needed.
    /// </summary>
    public struct FloatingTextEvent : NetworkMessage
    {
        /// <summary>
        /// The net id of the object the text floats over.
        /// </summary>
        public uint Over;
        public string Text;
    }

    /// <summary>
    /// How one line was spoken.
    /// </summary>
    public enum SpeechKind
    {
        Say = 0,
        Yell = 1,
        Shout = 2,
    }

    /// <summary>
    /// One line spoken somewhere, carried to the clients that hear it.
    ///
    /// Kind travels as an int rather than as <see cref="SpeechKind"/>.
    /// </summary>
    public struct SpeechEvent : NetworkMessage
    {
        /// <summary>
        /// The speaker's net id, which lets the client put the text over the
        /// speaker's body.
        /// </summary>
        public uint Speaker;

        /// <summary>
        /// Holds a SpeechKind value; the receiving side has to cast it back and deal with values
        /// outside 0 to 2.
        /// </summary>
        public int Kind;

        /// <summary>The speech.</summary>
        public string Text;
    }

    /// <summary>
    /// One row of a shop's stock, as the client that is about to trade with it sees
    /// it.
    /// </summary>
    public struct ShopItemRow
    {
        /// <summary>
        /// The shop's reference to this row, which the client sends back when it trades.
        /// </summary>
        public int Handle;
        public string Display;
        public string Detail;

        /// <summary>Asking price.</summary>
        public long Price;

        public int Count;
        /// <summary>
        /// When this is set, Count does not limit how many can be bought.
        /// </summary>
        public bool Endless;
        public int Level;

        /// <summary>The item's vnum; 0 when unset.</summary>
        public int Vnum;

        /// <summary>
        /// Carried as a plain int. The enum it stands for is not given here.
        /// </summary>
        public int Type;
    }

    /// <summary>
    /// One row of loot: an object one could take from a corpse or receptacle,
    /// flattened to the strings the window draws.
    /// </summary>
    public struct LootItemRow
    {
        /// <summary>The object's handle, sent back to take it.</summary>
        public int Handle;

        /// <summary>Nesting depth: 0 for a direct item, 1 for something inside one.</summary>
        public int Depth;

        /// <summary>Whether this row is itself a container.</summary>
        public bool IsContainer;

        /// <summary>How many identical items this row stands for.</summary>
        public int Count;

        /// <summary>The grouped display line.</summary>
        public string Display;

        /// <summary>The detail text, built by the server.</summary>
        public string Detail;

        /// <summary>The item's vnum; 0 when unset.</summary>
        public int Vnum;

        /// <summary>
        /// Carried as a plain int, the same as ShopItemRow.Type.
        /// </summary>
        public int Type;
    }

    /// <summary>One painted tile override of a <see cref="MaskPaint"/>.</summary>
    public struct PaintedTile
    {
        public int X;
        public int Y;
        public string Key;
    }

    /// <summary>One wall piece of a <see cref="MaskPaint"/>.</summary>
    public struct IsoWallPiece
    {
        public int X;
        public int Y;
        /// <summary>
        /// Byte fields keep each wall piece small on the wire, so each can only hold 0 to 255.
        /// </summary>
        public byte Row;
        public byte Column;
        public byte Post;
    }

    /// <summary>One mask cell that changed, and the painted tiles and walls the
    /// client needs in order to show it.</summary>
    public struct MaskPaint : NetworkMessage
    {
        public int CellX;
        public int CellY;
        public bool Blocked;
        /// <summary>
        /// Either array may arrive as null or empty when a cell change has nothing to draw.
        /// </summary>
        public PaintedTile[] Tiles;
        public IsoWallPiece[] Walls;
    }

    /// <summary>
    /// One line of game text for the client that drives a character: a
    /// <c>GameMessage</c> of the rules, its channel and kind carried as ints.
    /// </summary>
    public struct GameMessageEvent : NetworkMessage
    {
        /// <summary>Holds a MessageChannel value.</summary>
        public int Channel;

        /// <summary>Holds a MessageKind value.</summary>
        public int Kind;

        /// <summary>The line itself.</summary>
        public string Text;
    }

    /// <summary>
    /// What a corpse or other container holds, sent to the client that opened it.
    /// </summary>
    public struct LootResponse : NetworkMessage
    {
        /// <summary>Lets the client match the answer to the container it opened.</summary>
        public uint CorpseNetId;
        public string Title;

        /// <summary>One line per item inside; empty when the container is closed.</summary>
        public string[] Rows;
        public bool Closed;
        public bool Locked;

        /// <summary>Whether the container takes a key at all.</summary>
        public bool Lockable;

        /// <summary>Whether the opener carries that key.</summary>
        public bool HasKey;
    }

    /// <summary>
    /// A client's request for every mask paint made so far, so a player who joins
    /// late sees the same brushwork. It carries nothing.
    /// </summary>
    public struct MaskSyncRequest : NetworkMessage
    {
    }

    /// <summary>A trap marked at a point.</summary>
    public struct TrapMark : NetworkMessage
    {
        public float X;
        public float Y;
        public int Type;
        public int Kingdom;
        /// <summary>
        /// True when the receiving client is the one who set the trap.
        /// </summary>
        public bool Mine;
    }

    /// <summary>Which iso feature set a chunk draws from.</summary>
    public enum IsoKit
    {
        /// <summary>
        /// Fixed integers because chunks carry this value, so new kits must go on the end of the
        /// list.
        /// </summary>
        None = 0,
        Bank = 1,
        Hedge = 2,
        Plaster = 3,
        Trees = 4,
        Rock = 5,
        Timber = 6,
    }
}
