namespace SelroVan.Rules.Areas
{
    /// <summary>A mobile a reset made, waiting for the game to give it a body where it stands.</summary>
    public sealed class PendingMobile
    {
        public Character Mobile;
        public int RoomVnum;
        public float X;
        public float Y;
    }
}
