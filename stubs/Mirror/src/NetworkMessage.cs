// Stand-in for Mirror, written from this tree's callers: the marker every message struct
// carries, and the channels a message or command may travel on.
namespace Mirror
{
    /// <summary>
    /// Marks a struct as a message that a connection can send and a handler can receive.
    /// </summary>
    public interface NetworkMessage
    {
    }

    /// <summary>
    /// The channels of a connection. In one process every channel delivers in order.
    /// </summary>
    public static class Channels
    {
        /// <summary>Delivered, in order.</summary>
        public const int Reliable = 0;

        /// <summary>May be dropped on a real network; delivered here like the reliable one.</summary>
        public const int Unreliable = 1;
    }
}
