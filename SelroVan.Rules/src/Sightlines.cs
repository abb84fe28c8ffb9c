namespace SelroVan.Rules
{
    using System.Collections.Generic;
    using SelroVan.Rules.Areas;

    /// <summary>
    /// Each character's effective sight radius for one round, before they act.
    ///
    /// Measuring once per round and handing the same value to everything that
    /// asks means two characters in the same room always agree on whether it is
    /// dark, whatever order they act in.
    /// </summary>
    public static class Sightlines
    {
        /// <summary>
        /// The room of a character who is in no room.
        /// </summary>
        public const int Nowhere = -2147483648;

        /// <summary>
        /// Measures everyone in <paramref name="world"/> once, grouped by room,
        /// into <paramref name="into"/>, which is cleared first.
        /// </summary>
        public static void Measure(IEnumerable<Character> world, IDictionary<Character, Sightline> into)
        {
            // With no dictionary given nothing is measured, and the buckets are not recycled
            // either.
            if (into == null) return;
            into.Clear();

            // Buckets are held and reused rather than freshly allocated each round.
            Recycle();
            // Recycle runs before this check, so a null world still empties last round's buckets.
            if (world == null) return;

            foreach (Character character in world)
            {
                if (character == null) continue;
                // Every character with no room shares the one Nowhere bucket.
                int room = RoomOf(character);
                if (!occupants.TryGetValue(room, out List<Character> bucket))
                {
                    bucket = Borrow();
                    occupants[room] = bucket;
                }
                bucket.Add(character);
            }

            foreach (KeyValuePair<int, List<Character>> bucket in occupants)
            {
                // The room's darkness is decided once, with everyone in it, and
                // characters in no room are never in the dark.
                bool dark = bucket.Key != Nowhere && Darkness.IsRoomDark(bucket.Key, bucket.Value);
                foreach (Character character in bucket.Value)
                {
                    into[character] = new Sightline
                    {
                        Radius = Visibility.SightRadiusOf(character, dark),
                        InDarkness = dark,
                    };
                }
            }
        }

        /// <summary>
        /// The room a character stands in, or <see cref="Nowhere"/>.
        /// </summary>
        public static int RoomOf(Character character)
            => character != null && WorldRooms.TryRoomAt(character.X, character.Y, out int room)
                ? room
                : Nowhere;

        // A room is emptied into a spare bucket rather than discarded, so a full
        // round re-uses the lists it will need again.
        private static readonly Dictionary<int, List<Character>> occupants = new Dictionary<int, List<Character>>();
        /// <summary>
        /// Shared static state: Measure is not reentrant and must not run on two threads at once.
        /// </summary>
        private static readonly List<List<Character>> spare = new List<List<Character>>();

        private static List<Character> Borrow()
        {
            if (spare.Count == 0)
                return new List<Character>();

            // Taken from the end so the removal shifts no other element.
            List<Character> list = spare[spare.Count - 1];
            spare.RemoveAt(spare.Count - 1);
            return list;
        }

        private static void Recycle()
        {
            foreach (KeyValuePair<int, List<Character>> existing in occupants)
            {
                existing.Value.Clear();
                // Cleared before going back, so a borrowed list is always empty.
                spare.Add(existing.Value);
            }
            occupants.Clear();
        }

        /// <summary>For tests: measure afresh rather than across tests.</summary>
        public static void Reset()
        {
            Recycle();
            // Also drops the spare lists, so a test starts with no pooled memory.
            spare.Clear();
        }
    }
}
