using System;
using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;

namespace SelroVan.Rules.Combat
{
    /// <summary>
    /// Create water: fills a drink container the caster holds with water, twice the caster's
    /// level in measures, four times under rain, up to what it holds. A container holding some
    /// other liquid is refused.
    /// </summary>
    public static class CreationSpells
    {
        public const string CreateWaterSkill = "create water";

        public const string NotAContainer = "It is unable to hold water.";
        public const string OtherLiquid = "It contains some other liquid.";
        public const string AlreadyFull = "It is already full of water.";
        public const string IsFilled = "{0} is filled.";

        /// <summary>Create water wearing the skill name the columns file spells.</summary>
        public static SkillEffectEntry CreateWaterEntry =>
            new SkillEffectEntry { Name = CreateWaterSkill, Effect = CreateWater };

        private static SkillOutcome CreateWater(SkillAttempt attempt)
        {
            SkillOutcome outcome = SkillOutcomes.New();
            Character caster = attempt.User;
            Item item = attempt.TargetItem;
            if (caster == null || item == null) return outcome;

            if (item.Type != ItemType.DrinkContainer)
            {
                outcome.Messages.Add(To(caster, NotAContainer));
                return outcome;
            }
            // An empty container counts as unmixed whatever its liquid's name says.
            if (item.LiquidAmount != 0 && !string.Equals(item.LiquidName, "water", StringComparison.OrdinalIgnoreCase))
            {
                outcome.Messages.Add(To(caster, OtherLiquid));
                return outcome;
            }

            int room = item.Template.LiquidCapacity - item.LiquidAmount;
            int water = Math.Min(attempt.Level * (Weather.IsRaining ? 4 : 2), room);
            if (water <= 0)
            {
                outcome.Messages.Add(To(caster, AlreadyFull));
                return outcome;
            }

            item.LiquidNameOverride = "water";
            item.LiquidAmount += water;
            outcome.Messages.Add(To(caster, string.Format(IsFilled, item.ShortDescription)));
            outcome.Succeeded = true;
            return outcome;
        }

        private static AddressedMessage To(Character who, string line) =>
            new AddressedMessage(who, GameMessage.System(line));
    }
}
