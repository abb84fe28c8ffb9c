using System.Collections.Generic;
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Items
{
    /// <summary>
    /// The verbs that move items between the ground, the pack, containers and the
    /// worn slots, with ROM's messages: wear, remove, get, put, drop, the container
    /// verbs open, close, lock and unlock, and look in.
    ///
    /// Each verb has a word-driven form for typed commands and, where the panel
    /// needs one, an item-driven form that shares the same gates.
    /// </summary>
    public static class ItemVerbs
    {
        public const string WearWhat = "Wear, wield, or hold what?";
        public const string RemoveWhat = "Remove what?";
        public const string GetWhat = "Get what?";
        public const string DropWhat = "Drop what?";
        public const string NoSuchHere = "I see no {0} here.";
        public const string NothingHere = "I see nothing here.";
        public const string CannotTake = "You can't take that.";
        public const string CannotDrop = "You can't let go of it.";
        public const string GotIt = "You get {0}.";
        public const string Dropped = "You drop {0}.";
        public const string TooManyItems = "{0}: you can't carry that many items.";
        public const string PutWhatInWhat = "Put what in what?";
        public const string CannotDoThat = "You can't do that.";
        public const string NotAContainer = "That's not a container.";
        public const string ItIsClosed = "The {0} is closed.";
        public const string CannotFoldIntoItself = "You can't fold it into itself.";
        public const string NoRelicsInContainers = "You can't put relics in any kind of container.";
        public const string BadIdea = "You have a feeling that would be a bad idea.";
        public const string WontFit = "It won't fit.";
        public const string PutItIn = "You put {0} in {1}.";
        public const string PutItOn = "You put {0} on {1}.";
        public const string GotItFrom = "You get {0} from {1}.";
        public const string NothingLikeThatIn = "I see nothing like that in the {0}.";
        public const string CannotDoThatSorry = "Sorry, you can't do that.";
        public const string NotThatMuchSilver = "You don't have that much silver.";
        public const string NotThatMuchGold = "You don't have that much gold.";
        public const string LookInWhat = "Look in what?";
        public const string ItIsEmpty = "It is empty.";
        public const string HoldsThese = "{0} holds:";
        public const string OpenWhat = "Open what?";
        public const string CloseWhat = "Close what?";
        public const string LockWhat = "Lock what?";
        public const string UnlockWhat = "Unlock what?";
        public const string AlreadyOpen = "It's already open.";
        public const string AlreadyClosed = "It's already closed.";
        public const string ItIsLocked = "It's locked.";
        public const string NotClosed = "It's not closed.";
        public const string CannotBeLocked = "It can't be locked.";
        public const string NoKey = "You lack the key.";
        public const string AlreadyLocked = "It's already locked.";
        public const string AlreadyUnlocked = "It's already unlocked.";
        public const string YouOpen = "You open {0}.";
        public const string YouClose = "You close {0}.";
        public const string YouLock = "You lock {0}.";
        public const string YouUnlock = "You unlock {0}.";
        public const string TooHeavy = "{0}: you can't carry that much weight.";
        public const string DissolvesIntoSmoke = "{0} dissolves into smoke.";
        public const string CoinsNotImplemented = "Dropping and picking up coins is not implemented yet.";
        public const string NotCarried = "You do not have that item.";
        public const string CannotRemove = "You can't remove {0}.";
        public const string StopUsing = "You stop using {0}.";

        private static readonly Dictionary<WearLocation, string> WornMessages =
            new Dictionary<WearLocation, string>
            {
                [WearLocation.Light] = "You light {0} and hold it.",
                [WearLocation.FingerLeft] = "You wear {0} on your left finger.",
                [WearLocation.FingerRight] = "You wear {0} on your right finger.",
                [WearLocation.Neck1] = "You wear {0} around your neck.",
                [WearLocation.Neck2] = "You wear {0} around your neck.",
                [WearLocation.Body] = "You wear {0} on your torso.",
                [WearLocation.Head] = "You wear {0} on your head.",
                [WearLocation.Legs] = "You wear {0} on your legs.",
                [WearLocation.Feet] = "You wear {0} on your feet.",
                [WearLocation.Hands] = "You wear {0} on your hands.",
                [WearLocation.Arms] = "You wear {0} on your arms.",
                [WearLocation.Shield] = "You wear {0} as a shield.",
                [WearLocation.About] = "You wear {0} about your torso.",
                [WearLocation.Waist] = "You wear {0} about your waist.",
                [WearLocation.WristLeft] = "You wear {0} around your left wrist.",
                [WearLocation.WristRight] = "You wear {0} around your right wrist.",
                [WearLocation.Wield] = "You wield {0}.",
                [WearLocation.Hold] = "You hold {0} in your hand.",
                [WearLocation.Float] = "You release {0} and it floats next to you.",
                [WearLocation.Secondary] = "You wield {0} in your off-hand.",
            };

        /// <summary>Where it went: or the sentence picked when it has no slot.</summary>
        public static string WornMessage(WearLocation slot, string item)
        {
            // A slot that is not in the table, such as None, gets the generic sentence instead of
            // throwing.
            return WornMessages.TryGetValue(slot, out var template)
                ? string.Format(template, item)
                : string.Format("You wear {0}.", item);
        }

        /// <summary>
        /// wear, wield, hold,  or wear all.
        ///
        /// An item that is held lands in <see cref="WearLocation.Hold"/>, and
        /// light is held as well lit, see <see cref="WornMessage"/>.
        /// </summary>
        public static List<string> Wear(Character character, string argument)
        {
            var said = new List<string>();
            if (character == null) return said;

            if (string.IsNullOrWhiteSpace(argument))
            {
                said.Add(WearWhat);
                return said;
            }

            // wear all, quietly, item by item.
            if (string.Equals(argument.Trim(), "all", System.StringComparison.OrdinalIgnoreCase))
            {
                // Iterates over a copy because wearing may change the inventory. quiet hides every
                // failure, so an empty or unwearable pack says nothing at all.
                foreach (var item in new List<Item>(character.Inventory)) WearOne(character, item, said, quiet: true);
                return said;
            }

            var found = Find(character, argument);
            if (found == null) { said.Add(NotCarried); return said; }

            WearOne(character, found, said, quiet: false);
            return said;
        }

        // One of them, do_wear's per-object body: where it belongs, could it be worn
        // there, wear the item, tell the wearer (quiet for <c>wear all</c>).
        private static void WearOne(Character character, Item item, List<string> said, bool quiet)
        {
            // None means no slot fits the item. Any refusal from Equipment.Wear is reported
            // through Equipment.Describe.
            var slot = Equipment.ChooseSlot(character, item.Template);
            if (slot == WearLocation.None)
            {
                if (!quiet) said.Add(Equipment.Describe(WearError.CannotBeWornThere));
                return;
            }

            var why = Equipment.Wear(character, item, slot);
            if (why != WearError.None)
            {
                if (!quiet) said.Add(Equipment.Describe(why));
                return;
            }

            said.Add(WornMessage(slot, item.ToString()));
        }

        /// <summary>
        /// remove &lt;thing&gt;.
        ///
        /// The mirror of <see cref="Wear"/>, onto the worn gear: it is the worn gear
        /// that answers to the word and not the thing in the pack. Gear flagged
        /// NoRemove stays on.
        /// </summary>
        public static List<string> Remove(Character character, string argument)
        {
            var said = new List<string>();
            if (character == null) return said;

            if (string.IsNullOrWhiteSpace(argument))
            {
                said.Add(RemoveWhat);
                return said;
            }

            var worn = FindWorn(character, argument);
            if (worn == null) { said.Add(NotCarried); return said; }
            if ((worn.Template.ExtraFlags & ItemExtraFlags.NoRemove) != 0)
            {
                said.Add(string.Format(CannotRemove, worn.ToString()));
                return said;
            }

            // When Equipment.Remove refuses, nothing is said here; any message is left to that
            // call.
            if (!Equipment.Remove(character, worn)) return said;

            said.Add(string.Format(StopUsing, worn.ToString()));
            return said;
        }

        /// <summary>
        /// get &lt;thing&gt;, get all, or get &lt;thing&gt; [from] &lt;container&gt;.
        ///
        /// A leading amount of coins is refused as not implemented yet.
        /// </summary>
        public static List<string> Get(Character character, string argument)
        {
            var said = new List<string>();
            if (character == null) return said;

            if (string.IsNullOrWhiteSpace(argument))
            {
                said.Add(GetWhat);
                return said;
            }

            var words = argument.Trim().Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);

            // get [all|<thing>] from [all|<container>]: the word "from" is dropped.
            if (words.Length > 1 && string.Equals(words[1], "from", System.StringComparison.OrdinalIgnoreCase))
            {
                var rest = new List<string> { words[0] };
                for (int i = 2; i < words.Length; i++) rest.Add(words[i]);
                words = rest.ToArray();
            }

            if (words.Length > 1)
            {
                // get <thing> <container>: out of a bag.
                if (int.TryParse(words[0], out _))
                {
                    said.Add(CoinsNotImplemented);
                    return said;
                }
                GetFrom(character, words[0], words[1], said);
                return said;
            }

            var what = words[0];
            var here = Ground.WithinReach(character);

            if (IsAll(what, out var filter))
            {
                bool any = false;
                // Each ground item is offered to GetOne. "any" means a match was found, not that
                // it was taken, so refusals still count as found.
                foreach (var gi in here)
                    if (filter == null || Matches(gi.Item, filter)) { any = true; GetOne(character, gi.Item, said); }
                if (!any) said.Add(filter == null ? NothingHere : string.Format(NoSuchHere, filter));
                return said;
            }

            foreach (var gi in here)
                if (Matches(gi.Item, what)) { GetOne(character, gi.Item, said); return said; }

            said.Add(string.Format(NoSuchHere, what));
            return said;
        }

        private static void GetFrom(Character character, string wanted, string containerWord, List<string> said)
        {
            // "get x all.bag" and "get x all" are refused, so only one container is searched per
            // command.
            if (IsAll(containerWord, out _)) { said.Add(CannotDoThat); return; }

            var container = FindHere(character, containerWord);
            if (container == null) { said.Add(string.Format(NoSuchHere, containerWord)); return; }
            if (!container.CanHoldThings) { said.Add(NotAContainer); return; }
            if (container.IsClosed) { said.Add(string.Format(ItIsClosed, container.Name)); return; }

            if (IsAll(wanted, out var filter))
            {
                bool any = false;
                // Iterates over a snapshot because GetOne takes items out of the container while
                // looping.
                foreach (var item in Containers.Snapshot(container))
                    if (filter == null || Matches(item, filter)) { any = true; GetOne(character, item, said, container); }
                if (!any) said.Add(string.Format(NothingLikeThatIn, containerWord));
                return;
            }

            foreach (var item in Containers.Snapshot(container))
                if (Matches(item, wanted)) { GetOne(character, item, said, container); return; }

            said.Add(string.Format(NothingLikeThatIn, containerWord));
        }

        /// <summary>
        /// Takes <paramref name="item"/> out of <paramref name="container"/> into the
        /// pack, with the same gates as get: the container must hold things, be open
        /// and actually hold the item.
        /// </summary>
        public static List<string> TakeFrom(Character character, Item item, Item container)
        {
            var said = new List<string>();
            if (character == null || item == null || container == null) return said;

            if (!container.CanHoldThings) { said.Add(NotAContainer); return said; }
            if (container.IsClosed) { said.Add(string.Format(ItIsClosed, container.Name)); return said; }
            // The item must sit directly in this container, not in a bag nested inside it.
            if (item.Inside != container) { said.Add(string.Format(NothingLikeThatIn, container.Name)); return said; }

            GetOne(character, item, said, container);
            return said;
        }

        /// <summary>
        /// Whether <paramref name="character"/> can put their hands on it: in the pack,
        /// or in a bag that is in the pack or worn. An item that is itself worn does
        /// not count, nor does one on the ground.
        ///
        /// One gate for the panel's button and for the verb that would run it, so the
        /// two cannot say a thing is there when the other says it is not.
        /// </summary>
        public static bool CanActOn(Character character, Item item)
        {
            if (character == null || item?.Template == null || item.IsWorn) return false;
            // Climbs from the item through each bag holding it. It stops at the first level that
            // is in the pack, or at the first worn one.
            for (var up = item; up != null; up = up.Inside)
            {
                if (character.Inventory.Contains(up)) return true;
                // Reaching worn gear is true only for a bag above the item. The item itself being
                // worn was already refused on entry, so this guards the loop's first step.
                if (up.IsWorn) return up != item;   // a bag off the pack is worn gear
            }
            return false;
        }

        /// <summary>
        /// get &lt;item&gt; off the ground, the panel's get-button door.
        ///
        /// Only an item lying on the ground is taken; the gates are those of the verb.
        /// </summary>
        public static List<string> GetItem(Character character, Item item)
        {
            var said = new List<string>();
            if (character == null || item?.Template == null) return said;

            // Only an item listed on the ground anywhere is taken; reach is not checked here,
            // unlike the word form.
            if (!IsOnTheGround(item)) { said.Add(NothingHere); return said; }

            GetOne(character, item, said);
            return said;
        }

        private static bool IsOnTheGround(Item item)
        {
            foreach (var gi in Ground.All) if (gi.Item == item) return true;
            return false;
        }

        /// <summary>
        /// remove &lt;item&gt;, the panel's remove-button door.
        ///
        /// The same veto and the same one sentence as <see cref="Remove"/>, only the
        /// gear is the one it was asked for: the verb picks it by the word it was given
        /// and the button asks it for itself, by where it stands.
        /// </summary>
        public static List<string> RemoveItem(Character character, Item item)
        {
            var said = new List<string>();
            if (character == null || item?.Template == null || !item.IsWorn
                || character.WornAt(item.WornAt) != item) { said.Add(NotCarried); return said; }
            if ((item.Template.ExtraFlags & ItemExtraFlags.NoRemove) != 0)
            {
                said.Add(string.Format(CannotRemove, item.ToString()));
                return said;
            }

            if (!Equipment.Remove(character, item)) return said;

            said.Add(string.Format(StopUsing, item.ToString()));
            return said;
        }

        /// <summary>
        /// wear an item wherever it stands, the panel's wear-button door.
        ///
        /// There is no wear verb that takes an item, so this is the do_wear door: an
        /// item in a bag is taken out first, see <see cref="TakeFrom"/>, and the slot is
        /// the one that fits the item.
        /// </summary>
        public static List<string> WearItem(Character character, Item item)
        {
            var said = new List<string>();

            if (!CanActOn(character, item)) { said.Add(NotCarried); return said; }

            if (item.Inside != null)
            {
                said.AddRange(TakeFrom(character, item, item.Inside));
                // TakeFrom reports its own refusal, so when the item is still inside, its lines
                // are returned and nothing is worn.
                if (item.Inside != null) return said;   // could not be taken out
            }

            WearOne(character, item, said, quiet: false);
            return said;
        }

        /// <summary>
        /// drop &lt;item&gt; for whatever holds it, the panel's drop-button door.
        ///
        /// The same gates as the verb, one set of them: reach out of the bag first, the
        /// NoDrop refusal, and the one drop sentence. The verb's other words, part of a
        /// name and the drop-all, stay the verb's.
        /// </summary>
        public static List<string> DropItem(Character character, Item item)
        {
            var said = new List<string>();

            if (!CanActOn(character, item)) { said.Add(NotCarried); return said; }

            if (item.Inside != null)
            {
                said.AddRange(TakeFrom(character, item, item.Inside));
                // Same as in WearItem: a failed take-out leaves the item in the bag, and the
                // refusal is already said.
                if (item.Inside != null) return said;   // could not be taken out
            }

            if (!CanDrop(character, item)) { said.Add(CannotDrop); return said; }

            DropOne(character, item, said);
            return said;
        }

        /// <summary>
        /// put &lt;item&gt; in &lt;container&gt;, the panel's put door.
        ///
        /// The verb's gates, one set of them; an item already in another bag is taken
        /// out of it first, and one already in this container is left where it is.
        /// </summary>
        public static List<string> PutItem(Character character, Item item, Item container)
        {
            var said = new List<string>();

            if (!CanActOn(character, item) || container?.Template == null) { said.Add(NotCarried); return said; }
            if (item == container) { said.Add(CannotFoldIntoItself); return said; }
            if (container.Template.Type != ItemType.Container) { said.Add(NotAContainer); return said; }
            if (container.IsClosed) { said.Add(string.Format(ItIsClosed, container.Name)); return said; }
            // Refuses putting a bag into something it already holds, however deep, which would
            // make a loop.
            if (Containers.Holds(item, container)) { said.Add(CannotFoldIntoItself); return said; }
            if ((item.Template.ExtraFlags & ItemExtraFlags.NoBank) != 0)
            { said.Add(NoRelicsInContainers); return said; }
            if (!CanDrop(character, item)) { said.Add(CannotDrop); return said; }
            // Any weight multiplier other than 100, such as a bag that lightens or grows its load,
            // refuses nesting with the bad-idea sentence.
            if (Containers.WeightMultiplier(item) != 100) { said.Add(BadIdea); return said; }

            // Only an item in a different bag is taken out first. Taking out of the target
            // container would run the carry gates for nothing.
            if (item.Inside != null && item.Inside != container)
            {
                said.AddRange(TakeFrom(character, item, item.Inside));
                if (item.Inside != null) return said;   // could not be taken out
            }

            // The item is already in this container, so nothing moves and nothing is said.
            if (item.Inside == container) return said;
            if (!Containers.Fits(item, container, false)) { said.Add(WontFit); return said; }

            PutOne(character, item, container, said);
            return said;
        }

        // The per-object body of each loop, do_get's: take flag, count, weight, take, collect.
        private static void GetOne(Character character, Item item, List<string> said, Item container = null)
        {
            if ((item.Template.WearFlags & WearFlags.Take) == 0)
            {
                said.Add(CannotTake);
                return;
            }

            // The count is checked before the weight, and the limit counts every
            // item inside too.
            if (Carrying.CarriedCount(character) + Containers.Number(item) > Carrying.MaxCount(character))
            {
                said.Add(string.Format(TooManyItems, item.ToString()));
                return;
            }

            // Out of a bag already carried, the weight is already on the character.
            if (!(container != null && character.Inventory.Contains(container))
                && Carrying.CarriedWeight(character) + Containers.Weight(item) > Carrying.MaxWeight(character))
            {
                said.Add(string.Format(TooHeavy, item.ToString()));
                return;
            }

            if (container != null)
            {
                Containers.TakeOut(item);
                said.Add(string.Format(GotItFrom, item.ToString(), container.ToString()));
            }
            else
            {
                Ground.Take(item);
                said.Add(string.Format(GotIt, item.ToString()));
            }

            // Money is folded into the purse and never enters the inventory. It still takes the
            // count and weight gates above, and the "You get" line is already said.
            if (Money.Is(item)) { Money.Collect(character, item); return; }

            character.Inventory.Add(item);
        }

        public static List<string> Put(Character character, string argument)
        {
            var said = new List<string>();
            if (character == null) return said;

            var words = string.IsNullOrWhiteSpace(argument)
                ? new string[0]
                : argument.Trim().Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);

            // put X in bag, and X goes on bag, put in and put on reach the
            // same door, do_put.
            if (words.Length > 1 && (string.Equals(words[1], "in", System.StringComparison.OrdinalIgnoreCase)
                || string.Equals(words[1], "on", System.StringComparison.OrdinalIgnoreCase)))
            {
                var rest = new List<string> { words[0] };
                for (int i = 2; i < words.Length; i++) rest.Add(words[i]);
                words = rest.ToArray();
            }

            if (words.Length < 2)
            {
                said.Add(PutWhatInWhat);
                return said;
            }

            var wanted = words[0];
            var into = words[1];

            if (IsAll(into, out _)) { said.Add(CannotDoThat); return said; }

            var container = FindHere(character, into);
            if (container == null) { said.Add(string.Format(NoSuchHere, into)); return said; }
            if (container.Template.Type != ItemType.Container) { said.Add(NotAContainer); return said; }
            if (container.IsClosed) { said.Add(string.Format(ItIsClosed, container.Name)); return said; }

            if (IsAll(wanted, out var filter))
            {
                // Iterates over a copy because PutOne removes from the inventory. Items failing
                // any gate are skipped silently, and Fits is called with true here, unlike the
                // single put.
                foreach (var item in new List<Item>(character.Inventory))
                    if ((filter == null || Matches(item, filter)) && !item.IsWorn && item != container
                        && CanDrop(character, item) && (item.Template.ExtraFlags & ItemExtraFlags.NoBank) == 0
                        && Containers.WeightMultiplier(item) == 100 && Containers.Fits(item, container, true))
                        PutOne(character, item, container, said);
                return said;
            }

            var thing = Find(character, wanted);
            if (thing == null) { said.Add(NotCarried); return said; }
            if (thing == container) { said.Add(CannotFoldIntoItself); return said; }
            if (Containers.Holds(thing, container)) { said.Add(CannotFoldIntoItself); return said; }
            if ((thing.Template.ExtraFlags & ItemExtraFlags.NoBank) != 0)
            { said.Add(NoRelicsInContainers); return said; }
            if (!CanDrop(character, thing)) { said.Add(CannotDrop); return said; }
            if (Containers.WeightMultiplier(thing) != 100) { said.Add(BadIdea); return said; }
            if (!Containers.Fits(thing, container, false)) { said.Add(WontFit); return said; }

            PutOne(character, thing, container, said);
            return said;
        }

        private static void PutOne(Character character, Item item, Item container, List<string> said)
        {
            character.Inventory.Remove(item);
            Containers.PutIn(item, container);
            said.Add(string.Format(Containers.Has(container, ContainerFlags.PutOn) ? PutItOn : PutItIn, item.ToString(), container.ToString()));
        }

        // The container verbs: do_open, do_close, do_lock, do_unlock. Each checks
        // its gates in order and then flips the container's flag.
        public static List<string> Open(Character character, string argument) =>
            ChangeState(character, argument, OpenWhat, container =>
            {
                // Order matters: an open container reports already open, even when it is not
                // closeable or is locked.
                if (!container.IsClosed) return AlreadyOpen;
                if (!Containers.Has(container, ContainerFlags.Closeable)) return CannotDoThat;
                if (Containers.Has(container, ContainerFlags.Locked)) return ItIsLocked;
                Containers.Clear(container, ContainerFlags.Closed);
                return string.Format(YouOpen, container.ToString());
            });

        public static List<string> Close(Character character, string argument) =>
            ChangeState(character, argument, CloseWhat, container =>
            {
                if (container.IsClosed) return AlreadyClosed;
                if (!Containers.Has(container, ContainerFlags.Closeable)) return CannotDoThat;
                Containers.Set(container, ContainerFlags.Closed);
                return string.Format(YouClose, container.ToString());
            });

        public static List<string> Lock(Character character, string argument) =>
            ChangeState(character, argument, LockWhat, container =>
            {
                if (!container.IsClosed) return NotClosed;
                // A KeyVnum of 0 marks a container with no lock. The check comes before the key
                // search.
                if (container.Template.KeyVnum == 0) return CannotBeLocked;
                if (!HasKey(character, container.Template.KeyVnum)) return NoKey;
                if (Containers.Has(container, ContainerFlags.Locked)) return AlreadyLocked;
                Containers.Set(container, ContainerFlags.Locked);
                return string.Format(YouLock, container.ToString());
            });

        public static List<string> Unlock(Character character, string argument) =>
            ChangeState(character, argument, UnlockWhat, container =>
            {
                if (!container.IsClosed) return NotClosed;
                if (container.Template.KeyVnum == 0) return CannotBeLocked;
                if (!HasKey(character, container.Template.KeyVnum)) return NoKey;
                if (!Containers.Has(container, ContainerFlags.Locked)) return AlreadyUnlocked;
                Containers.Clear(container, ContainerFlags.Locked);
                return string.Format(YouUnlock, container.ToString());
            });

        // The same as the verbs, for a container the caller already holds: the verb
        // and the panel's button ask the same questions, so neither can answer otherwise.
        public static List<string> OpenItem(Character character, Item container) =>
            ActOnContainer(character, container, c =>
            {
                if (!c.IsClosed) return AlreadyOpen;
                if (!Containers.Has(c, ContainerFlags.Closeable)) return CannotDoThat;
                if (Containers.Has(c, ContainerFlags.Locked)) return ItIsLocked;
                Containers.Clear(c, ContainerFlags.Closed);
                return string.Format(YouOpen, c.ToString());
            });

        public static List<string> UnlockItem(Character character, Item container) =>
            ActOnContainer(character, container, c =>
            {
                if (!c.IsClosed) return NotClosed;
                if (c.Template.KeyVnum == 0) return CannotBeLocked;
                if (!HasKey(character, c.Template.KeyVnum)) return NoKey;
                if (!Containers.Has(c, ContainerFlags.Locked)) return AlreadyUnlocked;
                Containers.Clear(c, ContainerFlags.Locked);
                return string.Format(YouUnlock, c.ToString());
            });

        // One of the container verbs applied to an item the caller already holds.
        private static List<string> ActOnContainer(Character character, Item container, System.Func<Item, string> act)
        {
            var said = new List<string>();
            if (character == null || container == null) return said;
            if (container.Template.Type != ItemType.Container) { said.Add(NotAContainer); return said; }
            said.Add(act(container));
            return said;
        }

        // look in: an open container within reach, with what lies in it, ROM's do_look.
        public static List<string> LookIn(Character character, string argument)
        {
            var said = new List<string>();
            if (character == null) return said;

            if (string.IsNullOrWhiteSpace(argument)) { said.Add(LookInWhat); return said; }

            var container = FindHere(character, argument.Trim());
            if (container == null) { said.Add(string.Format(NoSuchHere, argument.Trim())); return said; }
            if (!container.CanHoldThings) { said.Add(NotAContainer); return said; }
            if (container.IsClosed) { said.Add(string.Format(ItIsClosed, container.Name)); return said; }
            if (container.Contents.Count == 0) { said.Add(ItIsEmpty); return said; }

            said.Add(string.Format(HoldsThese, container.ToString()));
            // Five spaces indent each content line beneath the heading.
            foreach (var item in container.Contents) said.Add("     " + item);
            return said;
        }

        private static List<string> ChangeState(Character character, string argument, string missing,
            System.Func<Item, string> act)
        {
            var said = new List<string>();
            if (character == null) return said;

            if (string.IsNullOrWhiteSpace(argument)) { said.Add(missing); return said; }

            var container = FindHere(character, argument.Trim());
            if (container == null) { said.Add(string.Format(NoSuchHere, argument.Trim())); return said; }
            if (container.Template.Type != ItemType.Container) { said.Add(NotAContainer); return said; }

            said.Add(act(container));
            return said;
        }

        // Whether a key with this vnum is in the character's inventory.
        public static bool HasKeyFor(Character character, int keyVnum) =>
            character != null && HasKey(character, keyVnum);

        private static bool HasKey(Character character, int keyVnum)
        {
            foreach (var item in character.Inventory)
                if (item.Template.Vnum == keyVnum) return true;
            return false;
        }

        internal static Item FindHere(Character character, string argument)
        {
            // Where you can reach, then the pack, then the gear on you.
            foreach (var gi in Ground.WithinReach(character))
                if (Matches(gi.Item, argument)) return gi.Item;

            foreach (var item in character.Inventory)
                if (!item.IsWorn && Matches(item, argument)) return item;

            // The 20 slots walked here line up with WearLocation values 0 to 19. A slot added past
            // 19 would not be searched.
            for (int w = 0; w < Carrying.MaxWear; w++)
            {
                var item = character.WornAt((WearLocation)w);
                if (item != null && Matches(item, argument)) return item;
            }

            return null;
        }

        /// <summary>
        /// drop &lt;thing&gt;, drop &lt;amount&gt; &lt;coins&gt; or drop all.
        ///
        /// A wanted item is put down on the tile the character stands on, see
        /// <see cref="Ground"/>. Dropped coins join the money already within reach
        /// as one money item.
        /// </summary>
        public static List<string> Drop(Character character, string argument)
        {
            var said = new List<string>();
            if (character == null) return said;

            if (string.IsNullOrWhiteSpace(argument))
            {
                said.Add(DropWhat);
                return said;
            }

            var words = argument.Trim().Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);

            // A leading number is taken as coin dropping, even with no kind word; an empty kind is
            // then refused.
            if (int.TryParse(words[0], out int count))
            {
                DropCoins(character, count, words.Length > 1 ? words[1] : "", said);
                return said;
            }

            if (IsAll(words[0], out var filter))
            {
                bool any = false;
                foreach (var item in new List<Item>(character.Inventory))
                {
                    if (item.IsWorn) continue;
                    if (filter != null && !Matches(item, filter)) continue;
                    if (!CanDrop(character, item)) continue;

                    any = true;
                    DropOne(character, item, said);
                }

                if (!any) said.Add(filter == null ? NothingHere : string.Format(NoSuchHere, filter));
                return said;
            }

            var found = Find(character, words[0]);
            if (found == null) { said.Add(NotCarried); return said; }
            if (!CanDrop(character, found)) { said.Add(CannotDrop); return said; }

            DropOne(character, found, said);
            return said;
        }

        // drop <amount> coins: silver or gold leaves the purse and adds to the
        // money item underfoot, which is handed over whole every time.
        private static void DropCoins(Character character, int amount, string kind, List<string> said)
        {
            bool silver = kind.Equals("coins", System.StringComparison.OrdinalIgnoreCase)
                || kind.Equals("coin", System.StringComparison.OrdinalIgnoreCase)
                || kind.Equals("silver", System.StringComparison.OrdinalIgnoreCase);
            bool gold = kind.Equals("gold", System.StringComparison.OrdinalIgnoreCase);

            // Amounts of zero or less are refused before the purse is touched.
            if (amount <= 0 || (!silver && !gold)) { said.Add(CannotDoThatSorry); return; }

            int totalGold = 0;
            int totalSilver = 0;

            if (silver)
            {
                if (character.Silver < amount) { said.Add(NotThatMuchSilver); return; }
                character.Silver -= amount;
                totalSilver = amount;
            }
            else
            {
                if (character.Gold < amount) { said.Add(NotThatMuchGold); return; }
                character.Gold -= amount;
                totalGold = amount;
            }

            // All money within reach is lifted and merged with the dropped amount. For example,
            // dropping 5 silver beside a pile of 10 silver and 2 gold leaves one item of 15 silver
            // and 2 gold.
            foreach (var gi in Ground.WithinReach(character))
            {
                if (!Money.Is(gi.Item)) continue;

                totalSilver += gi.Item.Silver;
                totalGold += gi.Item.Gold;
                Ground.Take(gi.Item);
            }

            var coins = Money.Create(totalGold, totalSilver);
            // When no money item can be made, the merged totals, including coins picked off the
            // ground, go into the purse, so nothing is lost.
            if (coins == null)
            {
                character.Silver += totalSilver;
                character.Gold += totalGold;
                said.Add(CoinsNotImplemented);
                return;
            }

            Ground.Put(coins, character.X, character.Y);
            said.Add(string.Format(Dropped, coins.ToString()));
        }

        private static void DropOne(Character character, Item item, List<string> said)
        {
            character.Inventory.Remove(item);
            Ground.Put(item, character.X, character.Y);
            said.Add(string.Format(Dropped, item.ToString()));

            // The item is placed and then taken back off the ground, so both lines are shown and
            // the item ends up nowhere.
            if ((item.Template.ExtraFlags & ItemExtraFlags.MeltDrop) != 0)
            {
                Ground.Take(item);
                said.Add(string.Format(DissolvesIntoSmoke, item.ToString()));
            }
        }

        internal static bool CanDrop(Character character, Item item)
        {
            if ((item.Template.ExtraFlags & ItemExtraFlags.NoDrop) == 0) return true;

            // Cursed items stay where their owner is, except at level 71 and up.
            return !character.IsNpc && character.Level > Character.MortalMaxLevel;
        }

        /// <summary>
        /// "all" on its own, or "all." followed by what to keep to: ROM's get all, get
        /// all.sword, put all.sword bag, drop all.sword.
        /// </summary>
        private static bool IsAll(string argument, out string filter)
        {
            filter = null;

            if (string.Equals(argument, "all", System.StringComparison.OrdinalIgnoreCase)) return true;
            if (argument.StartsWith("all.", System.StringComparison.OrdinalIgnoreCase))
            {
                // Everything after "all." is the filter. A bare "all." acts like "all".
                filter = argument.Substring(4);
                if (filter.Length == 0) filter = null;
                return true;
            }
            return false;
        }

        private static string CoinsOrContainer(string[] words)
        {
            // A leading number is read as an amount of coins, otherwise as a container.
            return int.TryParse(words[0], out _) ? CoinsNotImplemented : "Getting things out of containers is not implemented yet.";
        }

        internal static Item Find(Character character, string argument)
        {
            foreach (var item in character.Inventory)
            {
                if (item.IsWorn) continue;
                if (Matches(item, argument)) return item;
            }
            return null;
        }

        private static Item FindWorn(Character character, string argument)
        {
            for (int w = 0; w < Carrying.MaxWear; w++)
            {
                var item = character.WornAt((WearLocation)w);
                if (item != null && Matches(item, argument)) return item;
            }
            return null;
        }

        /// <summary>
        /// The same rule the grid uses: an item answers to any word that begins one
        /// of its names.
        /// </summary>
        public static bool Matches(Item item, string argument)
        {
            if (item?.Template == null || string.IsNullOrWhiteSpace(argument)) return false;

            string wanted = argument.Trim();
            // Matching is by prefix on each space-separated name, so "sw" finds "long sword". An
            // empty name part matches nothing, since blank arguments were refused above.
            foreach (var name in item.Template.Name.Split(' '))
                if (name.StartsWith(wanted, System.StringComparison.OrdinalIgnoreCase)) return true;

            return false;
        }

    }
}
