/*
 * Works out what happens when an item on the ground is sacrificed or when coins are split among a
 * group. It changes coin counts and removes the sacrificed item, but leaves every message for the
 * caller to send. Sacrifice finds the first reachable item whose name matches and runs it through
 * the refusals in a fixed order before paying silver. Refuse clears the room line, so only the
 * actor sees a refusal. SplitArgument parses the typed amounts and passes them to Split, which
 * uses Sharers to choose the group members present and pays each of them an equal share.
 */
using System;
using System.Collections.Generic;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Groups;
using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;

namespace SelroVan.Rules.Commands
{
    /// <summary>
    /// SACRIFICE &lt;ITEM&gt; — the item is taken from the world and its worth
    /// is paid out in silver; the results say what to send. Nothing is sent here.
    /// </summary>
    public static class SacrificeVerb
    {
        /// <summary>What the room is shown when it couldn't be specific.</summary>
        public const string OffersSelfRoom = "$n offers $mself to SelroVan, who graciously declines.";
        public const string OffersSelf = "SelroVan appreciates your offer and may accept it later.";
        public const string CannotFind = "You can't find it.";
        public const string EmptyTheCorpse = "Remove the items from the players corpse first.";
        public const string NotAcceptable = "$p is not an acceptable sacrifice.";
        public const string GodsRefuse = "At this time the Gods do not accept your sacrifice.";
        public const string OneCoin = "You get one silver coin for your sacrifice.";
        public const string SomeCoins = "You get {0} silver coins for your sacrifice.";
        public const string Sacrifices = "$n sacrifices $p to SelroVan.";

        public static SacrificeResult Sacrifice(
            Character actor,
            string argument,
            IReadOnlyList<GroundItem> reachable)
        {
            var result = new SacrificeResult { ToActor = new List<string>() };
            if (actor == null) return result;

            // A blank argument or the actor's own name counts as offering oneself, and the name
            // check ignores case.
            string name = (argument ?? "").Trim();
            if (name.Length == 0 || string.Equals(name, actor.Name, StringComparison.OrdinalIgnoreCase))
            {
                result.ToRoom = Act.Render(OffersSelfRoom, actor, null, null, null, null, null, null);
                result.ToActor.Add(OffersSelf);
                return result;
            }

            Item item = null;
            // Only the first matching item is taken, in the order the caller supplied; entries
            // with no item are skipped.
            if (reachable != null)
                foreach (GroundItem ground in reachable)
                    if (ground.Item != null && ItemVerbs.Matches(ground.Item, name))
                    {
                        item = ground.Item;
                        break;
                    }

            if (item == null) return Refuse(ref result, CannotFind);
            // A player's corpse must be empty first; this check comes before the takeable and
            // NoSac test, so a full player corpse gets this line.
            if (item.Type == ItemType.CorpsePc && item.Contents.Count > 0)
                return Refuse(ref result, EmptyTheCorpse);
            if (!item.Template.CanBeTaken || (item.Template.WearFlags & WearFlags.NoSac) != 0)
                return Refuse(ref result, Act.Render(NotAcceptable, actor, null, actor, null, null, item, null));
            // Under NoQuit only NPC corpses may be sacrificed, and every other item, player
            // corpses included, is refused.
            if (actor.IsAffectedBy(AffFlags.NoQuit) && item.Type != ItemType.CorpseNpc)
                return Refuse(ref result, GodsRefuse);

            // The worth is the item's level times three, at least one, capped
            // at its cost for anything but a corpse.
            int silver = Math.Max(1, item.Level * 3);
            // Example: a level-10 item costing 12 gives 30, capped to 12. A level-0 item still
            // starts at 1. Corpses keep level times three with no cap.
            if (item.Type != ItemType.CorpseNpc && item.Type != ItemType.CorpsePc)
                silver = (int)Math.Min(silver, item.Cost);

            result.ToActor.Add(silver == 1 ? OneCoin : string.Format(SomeCoins, silver));
            actor.Silver += silver;
            result.Silver = silver;
            result.ToRoom = Act.Render(Sacrifices, actor, null, null, null, null, item, null);

            // The item leaves the world only after the coins are paid, and it is handed back in
            // Consumed for the caller.
            Ground.Take(item);
            result.Consumed = item;
            return result;
        }

        /// <summary>
        /// Shared exit for every refusal: the actor's line is added and ToRoom is cleared, so
        /// bystanders see nothing.
        /// </summary>
        private static SacrificeResult Refuse(ref SacrificeResult result, string why)
        {
            result.ToActor.Add(why);
            result.ToRoom = null;
            return result;
        }

        // -------- split — the worth shared out among the group --------

        /// <summary>
        /// Who a split counts as: the actor plus everyone nearby in the same
        /// group, and not a charmed one.
        /// </summary>
        public static List<Character> Sharers(Character actor, IEnumerable<Character> near)
        {
            // The actor is first in the list, so a count of one means no one else qualified.
            var sharers = new List<Character>();
            if (actor == null) return sharers;
            sharers.Add(actor);
            if (near != null)
                foreach (Character there in near)
                    if (there != null && !ReferenceEquals(there, actor)
                        && Grouping.IsSameGroup(there, actor)
                        && !there.IsAffectedBy(AffFlags.Charm))
                        sharers.Add(there);
            return sharers;
        }

        public const string SplitHowMuch = "Split how much?";
        public const string GroupWouldNotLike = "Your group wouldn't like that.";
        public const string ZeroCoins = "You hand out zero coins, but no one notices.";
        public const string NotThatMuchToSplit = "You don't have that much to split.";
        public const string JustKeepIt = "Just keep it all.";
        public const string Cheapskate = "Don't even bother, cheapskate.";

        /// <summary>The player line: "SPLIT 100 50" — silver, then gold.</summary>
        public static SplitResult SplitArgument(
            Character actor, string argument, IEnumerable<Character> near)
        {
            var result = new SplitResult { ToActor = new List<string>() };
            string[] words = (argument ?? "").Trim().Split(
                new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                result.ToActor.Add(SplitHowMuch);
                return result;
            }
            // A word that isn't a number leaves that amount at zero, so "split abc" ends at the
            // zero-coins line in Split. A missing second word means no gold.
            _ = int.TryParse(words[0], out int silver);
            int gold = 0;
            if (words.Length > 1) _ = int.TryParse(words[1], out gold);
            return Split(actor, silver, gold, near);
        }

        /// <summary>
        /// The given coins, shared out evenly among the group; the leftover
        /// stays with the actor. The result reports what to send to whom.
        /// </summary>
        public static SplitResult Split(
            Character actor, int silver, int gold, IEnumerable<Character> near)
        {
            var result = new SplitResult { ToActor = new List<string>() };
            if (actor == null) return result;

            // The checks run in order: negative amounts, nothing to split, more than the actor
            // holds, then too few sharers. Each one returns before any coins move.
            if (gold < 0 || silver < 0)
            {
                result.ToActor.Add(GroupWouldNotLike);
                return result;
            }
            if (gold == 0 && silver == 0)
            {
                result.ToActor.Add(ZeroCoins);
                return result;
            }
            if (actor.Gold < gold || actor.Silver < silver)
            {
                result.ToActor.Add(NotThatMuchToSplit);
                return result;
            }

            List<Character> sharers = Sharers(actor, near);
            int count = sharers.Count;
            if (count < 2)
            {
                result.ToActor.Add(JustKeepIt);
                return result;
            }

            // Integer division: 100 silver among 3 gives each person 33, with 1 left over that
            // stays with the actor.
            int silverShare = silver / count;
            int silverLeft = silver % count;
            int goldShare = gold / count;
            int goldLeft = gold % count;
            // When neither coin type gives anyone at least one coin, for example 2 silver among 3,
            // nothing moves.
            if (goldShare == 0 && silverShare == 0)
            {
                result.ToActor.Add(Cheapskate);
                return result;
            }

            // The whole amount leaves the actor and the actor's share plus the remainder comes
            // back. With 100 split three ways, the actor ends with 34 and is 66 down.
            actor.Silver -= silver;
            actor.Silver += silverShare + silverLeft;
            actor.Gold -= gold;
            actor.Gold += goldShare + goldLeft;

            // A coin type is reported to the actor only when its per-person share is above zero.
            if (silverShare > 0)
                result.ToActor.Add($"You split {silver} silver coins. Your share is {silverShare + silverLeft} silver.");
            if (goldShare > 0)
                result.ToActor.Add($"You split {gold} gold coins. Your share is {goldShare + goldLeft} gold.");

            string toMember;
            // Members get a silver-only, gold-only or combined line, depending on which shares are
            // above zero; both being zero was refused earlier.
            if (goldShare == 0)
                toMember = $"$n splits {silver} silver coins. Your share is {silverShare} silver.";
            else if (silverShare == 0)
                toMember = $"$n splits {gold} gold coins. Your share is {goldShare} gold.";
            else
                toMember = $"$n splits {silver} silver and {gold} gold coins, giving you {silverShare} silver and {goldShare} gold.";

            result.ToMembers = new List<(Character, string)>();
            foreach (Character member in sharers)
            {
                // The actor's own share was settled earlier, so here only the others get coins and
                // a line.
                if (ReferenceEquals(member, actor)) continue;
                member.Silver += silverShare;
                member.Gold += goldShare;
                result.ToMembers.Add((member, Act.Render(toMember, actor, member, member, null, null, null, null)));
            }
            return result;
        }

        /// <summary>
        /// ToMembers is filled only on a completed split and stays null on every refusal, so Split
        /// reads false then.
        /// </summary>
        public struct SplitResult
        {
            public List<string> ToActor;
            public List<(Character Member, string Line)> ToMembers;
            /// <summary>True when anyone besides the actor got a share.</summary>
            public bool Split =>
                ToMembers != null && ToMembers.Count > 0;
        }
    }
}
