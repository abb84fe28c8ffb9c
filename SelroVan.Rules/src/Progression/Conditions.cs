using System.Collections.Generic;

namespace SelroVan.Rules.Progression
{
    /// <summary>
    /// The four conditions a player carries in <see cref="Character.Conditions"/>: drunkenness,
    /// fullness, thirst and hunger. Thirst and hunger count down to zero, where the player is
    /// thirsty or hungry; a condition set to -1 never changes.
    /// </summary>
    public static class Conditions
    {
        /// <summary>The most any condition holds after a gain.</summary>
        public const int Maximum = 48;

        /// <summary>Drunkenness above which speech slurs and drinking misses the mouth.</summary>
        public const int DrunkAbove = 10;

        public const string Hungry = "You are hungry.";
        public const string Thirsty = "You are thirsty.";
        public const string Sober = "You are sober.";

        /// <summary>The current value of a condition; 0 when the character carries none.</summary>
        public static int Of(Character character, Condition which)
        {
            int index = (int)which;
            if (character == null || character.Conditions == null
                || index < 0 || index >= character.Conditions.Length)
            {
                return 0;
            }
            return character.Conditions[index];
        }

        /// <summary>Whether the character is drunk enough to slur and to miss the mouth.</summary>
        public static bool IsDrunk(Character character)
        {
            return Of(character, Condition.Drunk) > DrunkAbove;
        }

        /// <summary>
        /// Moves a condition by <paramref name="amount"/>, kept within 0 and
        /// <see cref="Maximum"/>, and returns what the player is told. Mobiles, those above the
        /// mortal levels, a zero amount and a condition fixed at -1 change nothing.
        /// </summary>
        public static List<string> Gain(Character character, Condition which, int amount)
        {
            var said = new List<string>();
            int index = (int)which;
            if (character == null || character.IsNpc || amount == 0
                || character.Level > Character.MortalMaxLevel
                || character.Conditions == null || index < 0 || index >= character.Conditions.Length)
            {
                return said;
            }

            int before = character.Conditions[index];
            if (before == -1)
            {
                return said;
            }

            int after = before + amount;
            if (after < 0) after = 0;
            if (after > Maximum) after = Maximum;
            character.Conditions[index] = after;

            if (after == 0)
            {
                switch (which)
                {
                    case Condition.Hunger: said.Add(Hungry); break;
                    case Condition.Thirst: said.Add(Thirsty); break;
                    case Condition.Drunk:
                        // Sobering up is told once, on the step that reaches zero.
                        if (before != 0) said.Add(Sober);
                        break;
                }
            }
            return said;
        }

        /// <summary>
        /// One condition tick: drink wears off by one, and fullness, thirst and hunger fall, a
        /// body larger than medium burning through food twice as fast. Returns the lines for the
        /// player.
        /// </summary>
        public static List<string> Tick(Character character)
        {
            var said = new List<string>();
            if (character == null || character.IsNpc)
            {
                return said;
            }
            bool large = character.Size > Size.Medium;
            said.AddRange(Gain(character, Condition.Drunk, -1));
            said.AddRange(Gain(character, Condition.Full, large ? -4 : -2));
            said.AddRange(Gain(character, Condition.Thirst, -1));
            said.AddRange(Gain(character, Condition.Hunger, large ? -2 : -1));
            return said;
        }

        /// <summary>
        /// What regeneration is divided by: halved for a player who is starving, halved again
        /// for one dying of thirst. Mobiles are never divided.
        /// </summary>
        public static int RegenerationDivisor(Character character)
        {
            if (character == null || character.IsNpc)
            {
                return 1;
            }
            int divisor = 1;
            if (Of(character, Condition.Hunger) == 0) divisor *= 2;
            if (Of(character, Condition.Thirst) == 0) divisor *= 2;
            return divisor;
        }
    }
}
