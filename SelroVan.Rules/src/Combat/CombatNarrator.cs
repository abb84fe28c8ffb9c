using System.Collections.Generic;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Progression;

namespace SelroVan.Rules.Combat
{
    /// <summary>
    /// The lines a fight speaks: each blow in words that grow with its damage, a death, a
    /// skill learned in the doing, experience earned and a level gained.
    /// </summary>
    public static class CombatNarrator
    {
        /// <summary>The lines of one round of blows, to the attacker and the target.</summary>
        public static List<AddressedMessage> Narrate(Character attacker, Character target, RoundResult round)
        {
            var lines = new List<AddressedMessage>();
            if (attacker == null || target == null || round == null) return lines;

            foreach (AttackResult attack in round.Attacks)
            {
                lines.AddRange(NarrateHit(attacker, target, attack.Noun, attack.Hit ? attack.Damage : 0));
            }
            return lines;
        }

        /// <summary>
        /// One blow told to both sides: "Your slash wounds the orc." and "Bob's slash wounds
        /// you." A blow of 0 misses.
        /// </summary>
        public static List<AddressedMessage> NarrateHit(Character attacker, Character victim, string noun, int damage)
        {
            var lines = new List<AddressedMessage>();
            if (victim == null) return lines;

            string verb = VerbFor(damage);
            string mark = damage <= 24 ? "." : "!";
            string what = string.IsNullOrEmpty(noun) ? "attack" : noun;

            if (attacker == null)
            {
                lines.Add(Line(victim, $"The {what} {verb} you{mark}"));
                return lines;
            }

            if (ReferenceEquals(attacker, victim))
            {
                lines.Add(Line(attacker, $"Your {what} {verb} you{mark}"));
                return lines;
            }

            lines.Add(Line(attacker, $"Your {what} {verb} {Act.NameOf(attacker, victim)}{mark}"));
            lines.Add(Line(victim, $"{Capitalised(Act.NameOf(victim, attacker))}'s {what} {verb} you{mark}"));
            return lines;
        }

        /// <summary>The word for a blow of this much damage, from "misses" up.</summary>
        public static string VerbFor(int damage)
        {
            if (damage <= 0) return "misses";
            if (damage <= 4) return "scratches";
            if (damage <= 8) return "grazes";
            if (damage <= 12) return "hits";
            if (damage <= 16) return "injures";
            if (damage <= 20) return "wounds";
            if (damage <= 24) return "mauls";
            if (damage <= 28) return "decimates";
            if (damage <= 32) return "devastates";
            if (damage <= 36) return "maims";
            if (damage <= 40) return "MUTILATES";
            if (damage <= 44) return "DISEMBOWELS";
            if (damage <= 48) return "DISMEMBERS";
            if (damage <= 52) return "MASSACRES";
            if (damage <= 56) return "MANGLES";
            if (damage <= 60) return "*** DEMOLISHES ***";
            if (damage <= 75) return "*** DEVASTATES ***";
            if (damage <= 100) return "=== OBLITERATES ===";
            if (damage <= 125) return ">>> ANNIHILATES <<<";
            if (damage <= 150) return "<<< ERADICATES >>>";
            return "does UNSPEAKABLE things to";
        }

        /// <summary>A death, told to the one who died and the one who killed them.</summary>
        public static List<AddressedMessage> NarrateDeath(Character killer, Character victim)
        {
            var lines = new List<AddressedMessage>();
            if (victim == null) return lines;

            lines.Add(Line(victim, "You have been KILLED!!"));
            if (killer != null && !ReferenceEquals(killer, victim))
                lines.Add(Line(killer, $"{Capitalised(Act.NameOf(killer, victim))} is DEAD!!"));
            return lines;
        }

        /// <summary>Each skill improvement, told to the one who improved.</summary>
        public static List<AddressedMessage> NarrateLearning(IEnumerable<SkillLearned> learned)
        {
            var lines = new List<AddressedMessage>();
            if (learned == null) return lines;

            foreach (SkillLearned learning in learned)
            {
                if (learning == null || learning.Who == null) continue;
                lines.Add(new AddressedMessage(learning.Who, GameMessage.System(learning.Gain.FromFailure
                    ? $"You learn from your mistakes, and your {learning.SkillName} skill improves."
                    : $"You have become better at {learning.SkillName}!")));
            }
            return lines;
        }

        /// <summary>Experience earned (or lost).</summary>
        public static GameMessage Experience(long amount)
        {
            return GameMessage.System(amount >= 0
                ? $"You receive {amount} experience points."
                : $"You lose {-amount} experience points.");
        }

        /// <summary>A level gained, with what it brought.</summary>
        public static GameMessage LevelUp(LevelGain gain)
        {
            if (gain == null) return GameMessage.System("You raise a level!!");
            return GameMessage.System(
                $"You raise a level!!  You are now level {gain.Level}.  Your gain is: {gain.Health} hp, " +
                $"{gain.Mana} mana, {gain.Movement} mv, {gain.Trains} train{(gain.Trains == 1 ? "" : "s")}.");
        }

        private static AddressedMessage Line(Character reader, string text)
        {
            return new AddressedMessage(reader, GameMessage.Combat(MessageKind.Notice, text));
        }

        private static string Capitalised(string text)
        {
            return string.IsNullOrEmpty(text) ? text : char.ToUpperInvariant(text[0]) + text.Substring(1);
        }
    }
}
