/*
 * Resolves one attempt to flee combat. Each of four checks can end it with a message: no opponent,
 * webbed, a failed jump callback, or CombatState.Flee returning false. The jump callback runs
 * before CombatState.Flee. On success the room is told the actor fled. A player also gets a
 * personal message and either a sneaking-class escape or a 10 experience penalty below level 50.
 */
using System;
using System.Collections.Generic;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Progression;

namespace SelroVan.Rules.Commands
{
    public static class FleeVerb
    {
        public const string NotFighting = "You aren't fighting anyone.";
        public const string FeetStuck = "You can't flee your feet are stuck!";
        public const string Panic = "PANIC! You couldn't escape!";
        public const string YouFlee = "You flee from combat!";
        public const string HasFled = "$n has fled!";
        public const string SnuckAway = "You snuck away safely.";
        public const string LostExp = "You lost 10 exp.";
        public const int Penalty = 10;
        public const int PenaltyBelowLevel = 50;
        public const string SneakingClass = "assassin";

        public static FleeResult Flee(Character actor, IRandomSource random, Func<bool> jump)
        {
            FleeResult result = new FleeResult { ToActor = new List<string>() };
            if (actor == null) { return result; }

            if (actor.Fighting == null)
            {
                // With no opponent, a leftover Fighting position is reset to Standing.
                if (actor.Position == Position.Fighting)
                {
                    actor.Position = Position.Standing;
                }
                result.ToActor.Add(NotFighting);
                return result;
            }

            if (actor.IsAffectedBy(AffFlags.Web))
            {
                result.ToActor.Add(FeetStuck);
                return result;
            }

            // The web check comes first, so a webbed actor's jump is never invoked. A null
            // callback counts as a failed escape.
            if (jump == null || !jump())
            {
                result.ToActor.Add(Panic);
                return result;
            }

            if (!CombatState.Flee(actor, 3f))
            {
                result.ToActor.Add(NotFighting);
                return result;
            }

            result.Fled = true;
            result.ToRoom = HasFled;

            // NPCs get only the room message and never lose experience.
            if (actor.IsNpc) { return result; }

            result.ToActor.Add(YouFlee);

            // The escape chance is 3 * (Level / 2) with integer division. At level 21 that is 30,
            // so a roll below 30 avoids the penalty.
            if (string.Equals(actor.ClassName, SneakingClass, StringComparison.OrdinalIgnoreCase)
                && random != null && random.Percent() < 3 * (actor.Level / 2))
            {
                result.ToActor.Add(SnuckAway);
            }
            else if (actor.Level < PenaltyBelowLevel)
            {
                result.ToActor.Add(LostExp);
                if (random != null)
                {
                    // The penalty is applied as a negative gain through Levelling.
                    Levelling.GainExperience(actor, -Penalty, random);
                }
            }

            return result;
        }
    }
}
