/*
 * Carries the outcome of a give action. It holds the messages for giver, receiver and room, plus
 * the receiver, any bribe silver and the handed item. Given is true exactly when a receiver
 * message was set.
 */
using SelroVan.Rules.Flags;
using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;

namespace SelroVan.Rules.Commands
{
    public struct GiveResult
    {
        public string ToGiver;
        public string ToReceiver;
        public string ToRoom;
        public Character Receiver;
        public int BribeSilver;
        public Item Handed;

        public bool Given { get { return ToReceiver != null; } }
    }
}
