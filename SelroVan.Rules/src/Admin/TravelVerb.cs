using System.Collections.Generic;
using SelroVan.Rules.Commands;

namespace SelroVan.Rules.Admin
{
    /// <summary>
    /// The staff movement pair, goto and transfer: locate the target and
    /// return the move as an intent for the caller. Both print a fixed
    /// second-person success line naming the target.
    /// </summary>
    public enum TravelOutcome
    {
        Move,
        Refused,
    }

    public sealed class TravelResult
    {
        public TravelOutcome Outcome = TravelOutcome.Refused;

        /// <summary>The character that ends up moving -- the actor for goto, the
        /// target for transfer.</summary>
        public Character Mover;

        /// <summary>Where the mover lands -- the target for goto, the actor for
        /// transfer.</summary>
        public Character Destination;

        /// <summary>The lines for the actor.</summary>
        public List<string> Said = new List<string>();
    }

    public static class TravelVerb
    {
        public const string GotoWhom = "Goto whom?";
        public const string TransferWhom = "Transfer whom?";
        public const string NoTarget = "No target found by that name.";
        public const string AlreadyThere = "You are already there.";
        public const string Unmovable = "{0} cannot be moved from here.";

        public const string GotoDeparture = "{0} leaves in a swirling mist.";
        public const string GotoArrival = "{0} appears in a swirling mist.";
        public const string TransferDeparture = "{0} disappears in a mushroom cloud.";
        public const string TransferArrival = "{0} arrives from a puff of smoke.";
        public const string Transferred = "{0} has transferred you.";

        public const float ArrivalOffset = 1f;

        /// <summary>Moves the actor to the named character.</summary>
        public static TravelResult Goto(Character actor, string argument, IEnumerable<Character> world)
        {
            var said = new List<string>();
            string needle = (argument ?? "").Trim();
            if (needle.Length == 0)
            {
                said.Add(GotoWhom);
                return new TravelResult { Outcome = TravelOutcome.Refused, Said = said };
            }

            var destination = WorldLocator.Find(needle, world);
            if (destination == null)
            {
                said.Add(NoTarget);
                return new TravelResult { Outcome = TravelOutcome.Refused, Said = said };
            }
            if (destination == actor)
            {
                said.Add(AlreadyThere);
                return new TravelResult { Outcome = TravelOutcome.Refused, Said = said };
            }

            // the success line names the TARGET
            said.Add($"You go to {destination.Name}.");
            return new TravelResult
            {
                Outcome = TravelOutcome.Move, Mover = actor,
                Destination = destination, Said = said,
            };
        }

        public static TravelResult Transfer(Character actor, string argument, IEnumerable<Character> world)
        {
            var said = new List<string>();
            string needle = (argument ?? "").Trim();
            if (needle.Length == 0)
            {
                said.Add(TransferWhom);
                return new TravelResult { Outcome = TravelOutcome.Refused, Said = said };
            }

            var target = WorldLocator.Find(needle, world);
            if (target == null)
            {
                said.Add(NoTarget);
                return new TravelResult { Outcome = TravelOutcome.Refused, Said = said };
            }
            if (target == actor)
            {
                said.Add(AlreadyThere);
                return new TravelResult { Outcome = TravelOutcome.Refused, Said = said };
            }

            // the success line names the TARGET, too
            said.Add($"You transfer {target.Name}.");
            return new TravelResult
            {
                Outcome = TravelOutcome.Move, Mover = target,
                Destination = actor, Said = said,
            };
        }
    }
}
