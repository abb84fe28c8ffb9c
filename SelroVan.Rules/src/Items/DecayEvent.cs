namespace SelroVan.Rules.Items
{
    /// <summary>
    /// One item that crumbled on a decay tick, with who was carrying it (null on the ground)
    /// and the line that tells them.
    /// </summary>
    public class DecayEvent
    {
        public Item Item;
        public Character Carrier;
        public string Message;
    }
}
