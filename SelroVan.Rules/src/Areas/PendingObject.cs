using SelroVan.Rules.Items;

namespace SelroVan.Rules.Areas
{
    /// <summary>An object a reset made, waiting to be laid on the ground where it stands.</summary>
    public sealed class PendingObject
    {
        public Item Item;
        public int RoomVnum;
        public float X;
        public float Y;
    }
}
