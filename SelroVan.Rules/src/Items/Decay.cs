using System;
using System.Collections.Generic;

namespace SelroVan.Rules.Items
{
    /// <summary>
    /// Item decay — rot.c. An item with a timer counts down one each item tick (35 seconds);
    /// at zero it crumbles and is destroyed. Decay happens on the ground, in a pack, worn by a
    /// person, or inside any of those. Only a player's corpse spills what it holds; anything
    /// else is destroyed together with its contents.
    /// </summary>
    public static class Decay
    {
        /// <summary>One item-timer tick, in seconds (rot.c <c>#define PULSE_TICK 35</c>).</summary>
        public const float SecondsPerTick = 35f;

        /// <summary>The message given the room or carrier when an item at zero crumbles.</summary>
        public const string Crumbles = "{0} crumbles into dust.";

        /// <summary>A corpse of a mobile: "... is devoured by maggots." (rot.c).</summary>
        public const string Devoured = "{0} is devoured by maggots.";

        /// <summary>A corpse of a player: "... decays into dust." (rot.c).</summary>
        public const string Decays = "{0} decays into dust.";

        /// <summary>Food: "... decomposes." (rot.c).</summary>
        public const string Decomposes = "{0} decomposes.";

        /// <summary>A potion: "... has evaporated from disuse." (rot.c).</summary>
        public const string Evaporated = "{0} has evaporated from disuse.";

        /// <summary>A fountain: "... dries up." (rot.c).</summary>
        public const string DriesUp = "{0} dries up.";

        /// <summary>A portal: "... fades out of existence." (rot.c).</summary>
        public const string FadesOut = "{0} fades out of existence.";

        /// <summary>The message format for a kind of item.</summary>
        public static string MessageFor(ItemType type)
        {
            switch (type)
            {
                case ItemType.Fountain: return DriesUp;
                case ItemType.CorpseNpc: return Devoured;
                case ItemType.CorpsePc: return Decays;
                case ItemType.Food: return Decomposes;
                case ItemType.Potion: return Evaporated;
                case ItemType.Portal: return FadesOut;
                default: return Crumbles;
            }
        }

        /// <summary>
        /// One timer tick: every object with a timer loses one, wherever it is; the ones that
        /// reach zero are destroyed. Returns the events, each with its message, for the room or
        /// the carrier to read.
        /// </summary>
        public static List<DecayEvent> Tick(IEnumerable<Character> characters)
        {
            // Events are gathered first and items destroyed only afterwards, so that no list being
            // walked is changed mid-walk and each item counts down exactly once per tick.
            var events = new List<DecayEvent>(); // the ones that reached zero
            var decayed = new List<(Item item, Character carrier)>();
            // Everything is gathered before any timer moves, so a player's corpse spilling onto
            // the ground cannot add items to this same pass.
            foreach (GroundItem lying in Ground.All)
            {
                Collect(lying.Item, null, decayed);
            }
            if (characters != null)
            {
                foreach (Character character in characters)
                {
                    if (character == null)
                    {
                        continue;
                    }
                    foreach (Item item in character.Inventory)
                    {
                        Collect(item, character, decayed);
                    }
                    // The twenty slots are walked by index as well as the pack, because a worn
                    // item is taken out of the pack when it is put on.
                    for (int slot = 0; slot < Carrying.MaxWear; slot++)
                    {
                        Collect(character.WornAt((WearLocation)slot), character, decayed);
                    }
                }
            }
            foreach ((Item item, Character carrier) in decayed)
            {
                // A timer of zero or below means the item never decays; only a positive timer
                // counts down, and the item goes at the step that takes it from 1 to 0.
                if (item.Timer <= 0)
                {
                    continue; // no timer, no decay
                }
                if (--item.Timer <= 0)
                {
                    events.Add(new DecayEvent
                    {
                        Item = item,
                        Carrier = carrier,
                        Message = string.Format(MessageFor(item.Template.Type), item.ToString()),
                    });
                }
            }
            // A container and something inside it can both reach zero in one tick. The contents
            // are destroyed first, while they are still inside, so they never spill from a corpse
            // that is going in the same tick.
            foreach (DecayEvent decay in events)
            {
                Destroy(decay.Item, decay.Carrier);
            }
            return events;
        }

        /// <summary>Every object carried or worn or in a pack or on the ground, itself first.</summary>
        private static void Collect(Item item, Character carrier, List<(Item, Character)> into)
        {
            if (item == null)
            {
                return;
            }
            // Parent before children, so a pack's event comes before those of its contents, and
            // each contained item keeps the outer carrier.
            into.Add((item, carrier));
            foreach (Item inside in item.Contents)
            {
                Collect(inside, carrier, into);
            }
        }

        /// <summary>
        /// An item decays: a player's corpse spills its contents first — into the container it
        /// was in, into the pack of the one who carried it (or at their feet, what the pack cannot
        /// take), or onto the ground where it lay;
        /// anything else loses its contents with it — and then it is gone: worn off, out of the
        /// pack, out of a container, or off the ground.
        /// </summary>
        private static void Destroy(Item item, Character carrier)
        {
            bool corpse = item.Template.Type == ItemType.CorpsePc;
            Item container = item.Inside;
            // An item with neither a container nor a carrier is taken to be on the ground; its
            // position is read before anything moves, so that a corpse's spill lands where it lay.
            bool onGround = container == null && carrier == null;
            float x = 0f, y = 0f;
            if (onGround)
            {
                foreach (GroundItem lying in Ground.All)
                {
                    if (ReferenceEquals(lying.Item, item))
                    {
                        x = lying.X;
                        y = lying.Y;
                        break;
                    }
                }
            }
            // A copy of the contents is walked, since TakeOut changes the container's own list.
            foreach (Item inside in Containers.Snapshot(item))
            {
                Containers.TakeOut(inside);
                if (!corpse)
                {
                    continue; // lost with the item
                }
                if (container != null)
                {
                    Containers.PutIn(inside, container);
                }
                else if (carrier != null)
                {
                    // What the carrier cannot take falls to the ground at their feet.
                    if (!Carrying.TryTake(carrier, inside))
                    {
                        Ground.Put(inside, carrier.X, carrier.Y);
                    }
                }
                else
                {
                    Ground.Put(inside, x, y);
                }
            }
            if (container != null)
            {
                Containers.TakeOut(item);
            }
            else if (carrier != null)
            {
                Remove(carrier, item);
            }
            else
            {
                Ground.Take(item);
            }
        }

        /// <summary>extract_obj off a person: out from under the clothes and out of the pack.</summary>
        private static void Remove(Character carrier, Item item)
        {
            // Equipment.Remove puts the item back in the pack, which is why the pack removal comes
            // after it.
            if (item.IsWorn)
            {
                Equipment.Remove(carrier, item);
            }
            carrier.Inventory.Remove(item);
            // The slots are cleared as well, in case a slot still holds the item when its WornAt
            // does not say so.
            for (int slot = 0; slot < Carrying.MaxWear; slot++)
            {
                if (ReferenceEquals(carrier.WornAt((WearLocation)slot), item))
                {
                    carrier.SetWornAt((WearLocation)slot, null);
                }
            }
        }
    }
}
