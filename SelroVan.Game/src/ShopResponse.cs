using Mirror;

namespace SelroVan.Game
{
    /// <summary>
    /// A shopkeeper's answer, sent to the client that is trading with it.
    /// </summary>
    public struct ShopResponse : NetworkMessage
    {
        /// <summary>
        /// Lets the client match the answer to the keeper it opened, if more than one is in range.
        /// </summary>
        public uint KeeperNetId;
        public string Title;
        public ShopItemRow[] Rows;

        /// <summary>Why a transaction did not happen, as the keeper put it. An empty
        /// string means there was no refusal (a plain greeting, an accepted deal).</summary>
        public string Refusal;

        /// <summary>The buyer's gold / silver after this transaction, so the client's
        /// readout can move at once. A plain greeting sets both to 0.</summary>
        public long Gold, Silver;
    }
}
