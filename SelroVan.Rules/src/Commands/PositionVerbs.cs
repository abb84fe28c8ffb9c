using System;
using System.Collections.Generic;
using SelroVan.Rules.Admin;
using SelroVan.Rules.Flags;
using SelroVan.Rules.World;

namespace SelroVan.Rules.Commands
{
    /// <summary>What a change of posture came to: the line for the one who moved.</summary>
    public struct PositionResult
    {
        /// <summary>The line told to the one who moved (or woke someone).</summary>
        public string Actor;
    }

    /// <summary>
    /// stand, sit, rest, sleep and wake. A magical sleep keeps a sleeper down; a fighter cannot
    /// lie down or sit.
    /// </summary>
    public static class PositionVerbs
    {
        /// <summary>Said to a magical sleeper who tries to rise.</summary>
        public const string CannotWake = "You can't wake up!";
        /// <summary>Said to a fighter who tries to stand, rest or sleep.</summary>
        public const string AlreadyFighting = "You are already fighting!";
        /// <summary>Said to a fighter who tries to sit.</summary>
        public const string FinishFight = "Maybe you should finish this fight first?";

        /// <summary>stand: up from sitting, resting or (unless magically asleep) sleeping.</summary>
        public static PositionResult Stand(Character c)
        {
            if (c == null) return default(PositionResult);
            switch (c.Position)
            {
                case Position.Sleeping:
                    if (c.IsAffectedBy(AffFlags.Sleep)) return Say(CannotWake);
                    return Move(c, Position.Standing, "You wake and stand up.");
                case Position.Resting:
                case Position.Sitting:
                    return Move(c, Position.Standing, "You stand up.");
                case Position.Standing:
                    return Say("You are already standing.");
                case Position.Fighting:
                    return Say(AlreadyFighting);
                default:
                    return Say("You can't move.");
            }
        }

        /// <summary>sit: down from standing, up from resting or (unless magically asleep) sleeping.</summary>
        public static PositionResult Sit(Character c)
        {
            if (c == null) return default(PositionResult);
            switch (c.Position)
            {
                case Position.Sleeping:
                    if (c.IsAffectedBy(AffFlags.Sleep)) return Say(CannotWake);
                    return Move(c, Position.Sitting, "You wake and sit up.");
                case Position.Resting:
                    return Move(c, Position.Sitting, "You stop resting.");
                case Position.Sitting:
                    return Say("You are already sitting down.");
                case Position.Standing:
                    return Move(c, Position.Sitting, "You sit down.");
                case Position.Fighting:
                    return Say(FinishFight);
                default:
                    return Say("You can't move.");
            }
        }

        /// <summary>rest: from standing or sitting, or awake from a sleep that is not magical.</summary>
        public static PositionResult Rest(Character c)
        {
            if (c == null) return default(PositionResult);
            switch (c.Position)
            {
                case Position.Sleeping:
                    if (c.IsAffectedBy(AffFlags.Sleep)) return Say(CannotWake);
                    return Move(c, Position.Resting, "You wake up and start resting.");
                case Position.Resting:
                    return Say("You are already resting.");
                case Position.Sitting:
                case Position.Standing:
                    return Move(c, Position.Resting, "You rest.");
                case Position.Fighting:
                    return Say(AlreadyFighting);
                default:
                    return Say("You can't move.");
            }
        }

        /// <summary>sleep: from standing, sitting or resting; not in a fight.</summary>
        public static PositionResult Sleep(Character c)
        {
            if (c == null) return default(PositionResult);
            switch (c.Position)
            {
                case Position.Sleeping:
                    return Say("You are already sleeping.");
                case Position.Resting:
                case Position.Sitting:
                case Position.Standing:
                    return Move(c, Position.Sleeping, "You go to sleep.");
                case Position.Fighting:
                    return Say(AlreadyFighting);
                default:
                    return Say("You can't move.");
            }
        }

        /// <summary>
        /// wake alone stands the waker up; wake &lt;name&gt; wakes someone asleep nearby, unless
        /// the waker is asleep too or the sleep is magical.
        /// </summary>
        public static PositionResult Wake(Character c, string argument)
        {
            if (c == null) return default(PositionResult);
            string name = (argument ?? "").Trim();
            if (name.Length == 0) return Stand(c);
            if (c.Position <= Position.Sleeping) return Say("You are asleep yourself!");

            var nearby = new List<Character>();
            int here = Sightlines.RoomOf(c);
            foreach (Character other in Population.EveryoneOrEmpty())
                if (other != null && !ReferenceEquals(other, c) && Sightlines.RoomOf(other) == here && Visibility.CanSee(c, other))
                    nearby.Add(other);
            Character victim = WorldLocator.Find(name, nearby);
            if (victim == null) return Say("They aren't here.");
            if (victim.Position > Position.Sleeping) return Say(victim.Name + " is already awake.");
            if (victim.IsAffectedBy(AffFlags.Sleep)) return Say("You can't wake " + victim.Name + "!");

            victim.Position = Position.Standing;
            return Say("You wake " + victim.Name + ".");
        }

        private static PositionResult Say(string line) => new PositionResult { Actor = line };

        private static PositionResult Move(Character c, Position to, string actor)
        {
            c.Position = to;
            return Say(actor);
        }
    }
}
