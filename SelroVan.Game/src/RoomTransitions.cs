using System;
using SelroVan.Rules;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Tables;
using UnityEngine;
using Mirror;

namespace SelroVan.Game
{
    /// <summary>
    /// Fires RoomTransitions.Entered when a character crosses from one room
    /// into another — the signal mobile programs listen for.
    ///
    /// Each caller remembers where the character last was, so moving
    /// around inside one room stays silent.
    /// </summary>
    public static class RoomTransitions
    {
        /// <summary>
        /// Someone walked into a room.  Fired once per crossing, with the
        /// room's vnum.
        /// </summary>
        public static event Action<Character, int> Entered;

        /// <summary>
        /// Someone walked out of a room into another.  Fired once per
        /// crossing, before Entered, with the room left and the room entered.
        /// </summary>
        public static event Action<Character, int, int> Left;

        /// <summary>No room recorded yet.</summary>
        public const int Nowhere = int.MinValue;

        /// <summary>Drops every listener of Entered and Left.</summary>
        public static void Clear()
        {
            Entered = null;
            Left = null;
        }

        /// <summary>
        /// Records 'character' at the room under (x, y), raising Entered when
        /// they have crossed into another room.  A position outside every
        /// room changes nothing, and the first room recorded raises nothing.
        ///
        /// raise is off when someone else owns the firing for this crossing.
        /// </summary>
        public static void Notice(Character character, float x, float y, ref int lastRoom,
                                  bool raise = true)
        {
            // Only the caller's lastRoom carries state, so each caller must keep its own variable
            // per character. Callers are expected to start from Nowhere.
            if (character is null)
            {
                return;
            }
            if (!WorldRooms.TryRoomAt(x, y, out int room))
            {
                return;
            }
            // Movement within one room, or into no room at all, leaves lastRoom unchanged.
            if (room == lastRoom)
            {
                return;
            }

            int previous = lastRoom;
            // lastRoom is updated even when raise is off, so a later crossing is still measured
            // from the right room.
            lastRoom = room;
            if (previous == Nowhere)
            {
                // The first room recorded is not a crossing.
                return;
            }
            if (raise)
            {
                Left?.Invoke(character, previous, room);
                Entered?.Invoke(character, room);
            }
        }

    }
}
