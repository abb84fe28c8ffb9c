/*
 * Resolves two lightning spells into a SkillOutcome of messages, damage and blast data. Chain
 * lightning strikes its target, then keeps scanning the caster's harmful neighbours within 6.0,
 * moving the bolt to anyone but the character last struck and spending LevelPerHop of its charge
 * per strike. With nobody to jump to, it strikes the caster, and if the caster was already the
 * last struck it fizzles out. Call lightning refuses indoors or when it is not raining; otherwise
 * it rolls one damage figure and deals it, halved on a save, to each harmful neighbour. Both
 * spells send their lines through Say, and Chain routes every hit through Strike.
 */
using System.Collections.Generic;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Messaging;

namespace SelroVan.Rules.Combat
{
    public static class LightningSpells
    {
        /// <summary>
        /// Used both as the registered spell name and as the damage source named by every Strike,
        /// including hits that bounce back onto the caster.
        /// </summary>
        public const string ChainLightning = "chain lightning";
        public const string CallLightning = "call lightning";
        public const string LeapsRoom = "A lightning bolt leaps from $n's hand and arcs to $N.";
        public const string LeapsActor = "A lightning bolt leaps from your hand and arcs to $N.";
        public const string LeapsVictim = "A lightning bolt leaps from $n's hand and hits you!";
        public const string ArcsRoom = "The bolt arcs to $n!";
        public const string HitsYou = "The bolt hits you!";
        public const string FizzlesRoom = "The bolt seems to have fizzled out.";
        public const string GroundsOut = "The bolt grounds out through your body.";
        public const string WhoopsRoom = "The bolt arcs to $n...whoops!";
        public const string StruckByOwn = "You are struck by your own lightning!";
        public const string MustBeOutdoors = "You must be out of doors.";
        public const string NeedBadWeather = "You need bad weather.";
        public const string StrikesFoes = "Lightning strikes your foes!";
        public const string CallsRoom = "$n calls lightning to strike $s foes!";
        public const string Flashes = "Lightning flashes in the sky.";

        /// <summary>
        /// Charge lost per strike: at level 10 the bolts land with 10, 6 and 2 dice, and the next
        /// deduction leaves -2, so the chain ends after three strikes.
        /// </summary>
        public const int LevelPerHop = 4;

        /// <summary>
        /// Tested against the room's flags in Call; a set bit refuses the casting.
        /// </summary>
        private const long IndoorsFlag = 8L;

        public static SkillEffectEntry ChainLightningEntry => new SkillEffectEntry
        {
            Name = ChainLightning,
            Effect = attempt => Chain(attempt)
        };

        public static SkillEffectEntry CallLightningEntry => new SkillEffectEntry
        {
            Name = CallLightning,
            Effect = attempt => Call(attempt)
        };

        // Strikes the target, then bolts jump to anyone
        // else within range until the charge runs out.
        private static SkillOutcome Chain(SkillAttempt attempt)
        {
            SkillOutcome outcome = SkillOutcomes.New();
            Character caster = attempt.User;
            Character first = attempt.Target;
            // A missing caster, target or random source returns the blank outcome, with Succeeded
            // unset and no message or damage.
            if (caster == null || first == null || attempt.Random == null) { return outcome; }
            outcome.Succeeded = true;

            int charge = attempt.Level;
            outcome.Blast = AreaEffect.BlastAt(caster, 6.0f);
            // Arc records the bolt's path as points, starting at the caster and gaining one point
            // per strike.
            outcome.Arc = new List<(float X, float Y)> { (caster.X, caster.Y) };

            Say(outcome, attempt, caster, first, LeapsActor, LeapsVictim, LeapsRoom);
            // The first strike uses the full level; every later strike uses what remains after
            // each LevelPerHop deduction.
            Strike(ref outcome, attempt, first, charge);
            outcome.Arc.Add((first.X, first.Y));

            // The bolt was announced towards `first`, so it never bounced back
            // onto them; only the striking character or the caster is "last".
            Character last = first;
            charge -= LevelPerHop;
            while (charge > 0)
            {
                bool jumped = false;
                // Each pass queries the harmful neighbours again, so a character can be struck
                // again on a later pass, but the bolt never goes straight back to the one it just
                // hit.
                foreach (Character next in AreaEffect.HarmedBy(
                    caster, caster, attempt.Nearby ?? new List<Character>(), 6.0f))
                {
                    // Only the character just struck is skipped, so with two foes in reach the
                    // bolt alternates between them until the charge is spent.
                    if (ReferenceEquals(next, last)) { continue; }
                    jumped = true;
                    last = next;
                    Say(outcome, attempt, next, null, HitsYou, null, ArcsRoom);
                    Strike(ref outcome, attempt, next, charge);
                    outcome.Arc.Add((next.X, next.Y));
                    charge -= LevelPerHop;
                    // Stops in the middle of a pass once the charge is spent, so neighbours later
                    // in the list are not struck.
                    if (charge <= 0) { break; }
                }

                if (jumped) { continue; }

                // Nobody but the last character struck was in reach and the bolt had already come
                // back to the caster, so it ends here instead of striking the caster twice in a
                // row.
                if (ReferenceEquals(last, caster))
                {
                    Say(outcome, attempt, caster, null, GroundsOut, null, FizzlesRoom);
                    return outcome;
                }

                last = caster;
                Say(outcome, attempt, caster, null, StruckByOwn, null, WhoopsRoom);
                // The self-strike is credited to attempt.User like every other hit, using the
                // charge left at this point.
                Strike(ref outcome, attempt, caster, charge);
                outcome.Arc.Add((caster.X, caster.Y));
                charge -= LevelPerHop;
                // A dead caster ends the chain; a living one lets the loop scan again, with the
                // caster now skipped as last.
                if (caster.IsDead) { return outcome; }
            }

            return outcome;
        }

        private static void Strike(
            ref SkillOutcome outcome, SkillAttempt attempt, Character struck, int level)
        {
            // Dice(level, 6), cut to a third on a successful lightning save by integer division: a
            // roll of 20 becomes 6.
            int damage = attempt.Random.Dice(level, 6);
            if (SavingThrows.Saves(level, struck, DamageClass.Lightning, attempt.Random))
            {
                damage /= 3;
            }

            SkillOutcomes.Damage(
                ref outcome, attempt.User, struck, ChainLightning, damage,
                DamageClass.Lightning);
        }

        private static SkillOutcome Call(SkillAttempt attempt)
        {
            SkillOutcome outcome = SkillOutcomes.New();
            Character caster = attempt.User;
            if (caster == null || attempt.Random == null) { return outcome; }

            // Only a room that is both found and described, with the indoors bit set, refuses; a
            // failed lookup counts as outdoors.
            if (WorldRooms.TryRoomAt(caster.X, caster.Y, out int at)
                && WorldRooms.TryDescribe(at, out RoomData room)
                && room != null && (room.RoomFlags & IndoorsFlag) != 0)
            {
                outcome.Messages.Add(new AddressedMessage(
                    caster,
                    GameMessage.Combat(MessageKind.Notice, MustBeOutdoors)));
                return outcome;
            }

            // Checked after the indoors test, so an indoor caster hears only the outdoors line.
            if (!Weather.IsRaining)
            {
                outcome.Messages.Add(new AddressedMessage(
                    caster,
                    GameMessage.Combat(MessageKind.Notice, NeedBadWeather)));
                return outcome;
            }

            outcome.Succeeded = true;
            // Rolled once for the whole casting: at level 20 this is Dice(10, 8), and each target
            // takes that same figure, or half of it on a save, for example 45 or 22.
            int damage = attempt.Random.Dice(attempt.Level / 2, 8);

            outcome.Blast = AreaEffect.BlastAt(caster, 6.0f);
            outcome.Messages.Add(new AddressedMessage(
                caster, GameMessage.System(StrikesFoes)));

            // The room line goes to every listed neighbour except the caster, whether or not they
            // end up harmed.
            foreach (Character bystander in attempt.Nearby ?? new List<Character>())
            {
                if (bystander == null || ReferenceEquals(bystander, caster)) { continue; }
                outcome.Messages.Add(new AddressedMessage(
                    bystander,
                    GameMessage.System(Act.Render(CallsRoom, caster, null, bystander))));
            }

            foreach (Character target in AreaEffect.HarmedBy(
                caster, caster, attempt.Nearby ?? new List<Character>(), 6.0f))
            {
                int share = SavingThrows.Saves(
                    attempt.Level, target, DamageClass.Lightning, attempt.Random)
                    ? damage / 2 : damage;

                SkillOutcomes.Damage(
                    ref outcome, caster, target, CallLightning, share,
                    DamageClass.Lightning);
            }

            return outcome;
        }

        /// <summary>
        /// Sends up to three renderings of one event: toActor to the actor, toVictim to the victim
        /// when both are given, and toRoom to each neighbour who is neither. A null string skips
        /// its audience, as the arc and fizzle calls do for the victim.
        /// </summary>
        private static void Say(
            SkillOutcome outcome,
            SkillAttempt attempt,
            Character actor,
            Character victim,
            string toActor,
            string toVictim,
            string toRoom)
        {
            if (toActor != null)
            {
                outcome.Messages.Add(new AddressedMessage(
                    actor,
                    GameMessage.Combat(
                        MessageKind.Notice,
                        Act.Render(toActor, actor, victim, actor))));
            }

            if (toVictim != null && victim != null)
            {
                outcome.Messages.Add(new AddressedMessage(
                    victim,
                    GameMessage.Combat(
                        MessageKind.Notice,
                        Act.Render(toVictim, actor, victim, victim))));
            }

            if (toRoom == null || attempt.Nearby == null) { return; }

            foreach (Character bystander in attempt.Nearby)
            {
                if (bystander == null
                    || ReferenceEquals(bystander, actor)
                    || ReferenceEquals(bystander, victim))
                {
                    continue;
                }

                outcome.Messages.Add(new AddressedMessage(
                    bystander,
                    GameMessage.Combat(
                        MessageKind.Notice,
                        Act.Render(toRoom, actor, victim, bystander))));
            }
        }
    }
}
