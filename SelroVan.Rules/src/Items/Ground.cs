using System;
using System.Collections.Generic;

namespace SelroVan.Rules.Items
{
    /// <summary>
    /// An item somewhere in the world rather than in anyone's pack — handler.c's objects-in-rooms
    /// (<c>obj_to_room</c>/<c>obj_from_room</c>), plus a continuous position, so that "what's
    /// within reach to pick up" is a distance check.
    /// </summary>
    public readonly struct GroundItem
    {
        public readonly Item Item;
        public readonly float X;
        public readonly float Y;
        public GroundItem(Item item, float x, float y)
        {
            Item = item;
            X = x;
            Y = y;
        }
    }

    /// <summary>Items sitting on the ground — see <see cref="GroundItem"/>.</summary>
    public static class Ground
    {
        /// <summary>How close an item on the ground has to be to be picked up.</summary>
        public const float PickUpRange = 1.5f;

        /// <summary>
        /// The same list is handed out through All, so callers must not change the ground while
        /// walking it.
        /// </summary>
        private static readonly List<GroundItem> lying = new List<GroundItem>();
        /// <summary>An item landed on the ground (dropped, a corpse made, loaded).</summary>
        public static event Action<GroundItem> Added;
        /// <summary>An item left the ground (picked up, decayed away, consumed).</summary>
        public static event Action<Item> Removed;

        /// <summary>Every item currently on the ground, any room — read-only.</summary>
        public static IReadOnlyList<GroundItem> All { get { return lying; } }
        public static int Count { get { return lying.Count; } }

        /// <summary>Puts an item down at a place — raises <see cref="Added"/>.</summary>
        public static void Put(Item item, float x, float y)
        {
            if (item == null)
            {
                return;
            }
            // Never on the ground twice, and never worn there.
            Take(item);
            item.WornAt = WearLocation.None;
            var entry = new GroundItem(item, x, y);
            lying.Add(entry);
            Added?.Invoke(entry);
        }

        /// <summary>Takes an item back off the ground — by identity; raises <see cref="Removed"/>.</summary>
        public static bool Take(Item item)
        {
            if (item == null)
            {
                return false;
            }
            for (int i = 0; i < lying.Count; i++)
            {
                if (!ReferenceEquals(lying[i].Item, item))
                {
                    continue;
                }
                lying.RemoveAt(i);
                Removed?.Invoke(item);
                return true;
            }
            return false;
        }

        /// <summary>Everything within a range of a point, nearest first.</summary>
        public static List<GroundItem> Within(float x, float y, float range)
        {
            var found = new List<GroundItem>();
            // Squared distances are compared, so no square root is needed, and an item exactly at
            // the range counts.
            float rangeSquared = range * range;
            foreach (GroundItem entry in lying)
            {
                float dx = entry.X - x;
                float dy = entry.Y - y;
                if (dx * dx + dy * dy <= rangeSquared)
                {
                    found.Add(entry);
                }
            }
            found.Sort((a, b) =>
            {
                float da = (a.X - x) * (a.X - x) + (a.Y - y) * (a.Y - y);
                float db = (b.X - x) * (b.X - x) + (b.Y - y) * (b.Y - y);
                return da.CompareTo(db);
            });
            return found;
        }

        /// <summary>What a character could pick up from where they're standing — <see cref="PickUpRange"/>, nearest first.</summary>
        public static List<GroundItem> WithinReach(Character character)
        {
            return character == null ? new List<GroundItem>() : Within(character.X, character.Y, PickUpRange);
        }

        /// <summary>Empties the ground of every item, raising Removed apiece.</summary>
        public static void Clear()
        {
            if (lying.Count == 0)
            {
                return;
            }
            // The copy lets Removed handlers read or change the ground, which is already empty,
            // without breaking this loop.
            var held = new List<GroundItem>(lying);
            lying.Clear();
            foreach (GroundItem entry in held)
            {
                Removed?.Invoke(entry.Item);
            }
        }
    }
}
