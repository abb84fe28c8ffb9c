using SelroVan.Rules.Areas;
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Items
{
    /// <summary>
    /// Where banking may be done and what the storage box takes.
    /// </summary>
    public static class Banking
    {
        /// <summary>
        /// The room flag that marks a bank, the area file's letter B (bit 1, counting A as bit 0
        /// as <see cref="RoomFlags"/> does), a letter no other room flag takes.
        /// </summary>
        public const long BankRoomFlag = 2L;

        public const string CannotStoreRelic = "You cannot store a relic.";
        public const string EmptyItFirst = "You will have to empty it first.";

        /// <summary>
        /// Whether the character stands in a room flagged as a bank. Outside any described room
        /// there is no bank.
        /// </summary>
        public static bool AtABank(Character character)
        {
            if (character == null)
            {
                return false;
            }
            if (!WorldRooms.TryRoomAt(character.X, character.Y, out int vnum))
            {
                return false;
            }
            return WorldRooms.TryDescribe(vnum, out RoomData room)
                && room != null
                && (room.RoomFlags & BankRoomFlag) != 0;
        }

        /// <summary>
        /// Null when the item may go into the box; otherwise the line to show. Relics never go
        /// in, and a container must be empty, because the box keeps each item alone.
        /// </summary>
        public static string RefusalToStore(Item item)
        {
            if (item == null || item.Template == null)
            {
                return BankVerbs.CannotDoThat;
            }
            if ((item.Template.ExtraFlags & ItemExtraFlags.NoBank) != 0)
            {
                return CannotStoreRelic;
            }
            if (item.Contents.Count > 0)
            {
                return EmptyItFirst;
            }
            return null;
        }
    }
}
