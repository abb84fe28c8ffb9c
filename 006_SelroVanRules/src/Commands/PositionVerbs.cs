using System;
using System.Collections.Generic;
using SelroVan.Rules.Admin;
using SelroVan.Rules.Flags;
using SelroVan.Rules.World;

namespace SelroVan.Rules.Commands
{
    /// <summary>
    /// What a change of posture came to: the line for the one who moved, the line for the room
    /// (null when it sees nothing), and, for wake, who was woken and what they are told.
    /// </summary>
    public struct PositionResult
    {
        public string Actor;
        public string Room;
        public Character Target;
        public string ToTarget;
    }

    /// <summary>
    /// stand, sit, rest, sleep and wake. A magical sleep keeps a sleeper down; a fighter cannot
    /// lie down or sit.
    /// </summary>
    public static class PositionVerbs
    {
        public const string CannotWake = "You can't wake up!";
        public const string AlreadyFighting = "You are already fighting!";
        public const string FinishFight = "Maybe you should finish this fight first?";

        public static PositionResult Stand(Character c)
        {
            if (c == null) return default(PositionResult);
            switch (c.Position)
            {
                case Position.Sleeping:
                    if (c.IsAffectedBy(AffFlags.Sleep)) return Say(CannotWake);
                    return Move(c, Position.Standing, "You wake and stand up.", "{0} wakes and stands up.");
                case Position.Resting:
                case Position.Sitting:
                    return Move(c, Position.Standing, "You stand up.", "{0} stands up.");
                case Position.Standing:
                    return Say("You are already standing.");
                case Position.Fighting:
                    return Say(AlreadyFighting);
                default:
                    return Say("You can't move.");
            }
        }

        public static PositionResult Sit(Character c)
        {
            if (c == null) return default(PositionResult);
            switch (c.Position)
            {
                case Position.Sleeping:
                    if (c.IsAffectedBy(AffFlags.Sleep)) return Say(CannotWake);
                    return Move(c, Position.Sitting, "You wake and sit up.", "{0} wakes and sits up.");
                case Position.Resting:
                    return Move(c, Position.Sitting, "You stop resting.", null);
                case Position.Sitting:
                    return Say("You are already sitting down.");
                case Position.Standing:
                    return Move(c, Position.Sitting, "You sit down.", "{0} sits down on the ground.");
                case Position.Fighting:
                    return Say(FinishFight);
                default:
                    return Say("You can't move.");
            }
        }

        public static PositionResult Rest(Character c)
        {
            if (c == null) return default(PositionResult);
            switch (c.Position)
            {
                case Position.Sleeping:
                    if (c.IsAffectedBy(AffFlags.Sleep)) return Say(CannotWake);
                    return Move(c, Position.Resting, "You wake up and start resting.", "{0} wakes up and starts resting.");
                case Position.Resting:
                    return Say("You are already resting.");
                case Position.Sitting:
                case Position.Standing:
                    return Move(c, Position.Resting, "You rest.", "{0} sits down and rests.");
                case Position.Fighting:
                    return Say(AlreadyFighting);
                default:
                    return Say("You can't move.");
            }
        }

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
                    return Move(c, Position.Sleeping, "You go to sleep.", "{0} goes to sleep.");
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
            foreach (Character other in Population.EveryoneOrEmpty())
                if (other != null && !ReferenceEquals(other, c) && Visibility.CanSee(c, other))
                    nearby.Add(other);
            Character victim = WorldLocator.Find(name, nearby);
            if (victim == null) return Say("They aren't here.");
            if (victim.Position > Position.Sleeping) return Say(victim.Name + " is already awake.");
            if (victim.IsAffectedBy(AffFlags.Sleep)) return Say("You can't wake " + victim.Name + "!");

            victim.Position = Position.Standing;
            return new PositionResult
            {
                Actor = "You wake " + victim.Name + ".",
                Target = victim,
                ToTarget = c.Name + " wakes you.",
            };
        }

        private static PositionResult Say(string line) => new PositionResult { Actor = line };

        private static PositionResult Move(Character c, Position to, string actor, string room)
        {
            c.Position = to;
            return new PositionResult { Actor = actor, Room = room == null ? null : string.Format(room, c.Name) };
        }
    }
}
