using System;

using SelroVan.Rules.Messaging;

namespace SelroVan.Rules.Combat
{
    /// <summary>
    /// The spells that touch the weather.
    /// </summary>
    public static class WeatherSpells
    {
        /// <summary>
        /// The spell's name, as entered.
        /// </summary>
        public const string ControlWeather = "control weather";

        /// <summary>
        /// What it asks when the caster names neither.
        /// </summary>
        public const string BetterOrWorse = "Do you want it to get better or worse?";

        /// <summary>
        /// What it says once it has.
        /// </summary>
        public const string Influenced = "Your magic has now influenced future conditions. This kind of magic is cumulative and takes time to take effect.";

        /// <summary>
        /// The spell, for the table.
        /// </summary>
        public static SkillEffectEntry ControlWeatherEntry => new SkillEffectEntry
        {
            Name = ControlWeather,
            Effect = attempt => Control(attempt),
        };

        /// <summary>
        /// Control the weather.
        /// </summary>
        public static SkillOutcome Control(SkillAttempt attempt)
        {
            // Control weather has three outcomes: "better" pushes the weather up, "worse" pushes
            // it down, and any other word pushes it neither way.
            SkillOutcome outcome = SkillOutcomes.New();
            Character? caster = attempt.User;
            if (caster == null) return outcome;

            // Matching is exact and case-sensitive after trimming, so "Better" falls through to
            // the question.
            string argument = (attempt.Argument ?? "").Trim();
            if (argument == "better")
            {
                // The push is (level / 3) d4. For example, level 30 rolls 10d4, giving 10 to 40.
                // Below level 3 no dice are rolled.
                Weather.Influence(attempt.Random.Dice(attempt.Level / 3, 4));
            }
            else if (argument == "worse")
            {
                // "Worse" uses the same roll with its sign flipped.
                Weather.Influence(-attempt.Random.Dice(attempt.Level / 3, 4));
            }
            else
            {
                outcome.Messages.Add(new AddressedMessage(caster, GameMessage.System(BetterOrWorse)));
            }

            // This point is reached from every branch, including the one that asked the question.
            outcome.Succeeded = true;
            outcome.Messages.Add(new AddressedMessage(caster, GameMessage.System(Influenced)));
            return outcome;
        }
    }
}
