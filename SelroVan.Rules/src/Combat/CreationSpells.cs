using System;
using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;

namespace SelroVan.Rules.Combat
{
    /// <summary>
    /// Create water: fills a drink container the caster holds with water, twice the caster's
    /// level in measures, four times under rain, up to what it holds. A container holding some
    /// other liquid is refused. Create food, create spring and continual light set their item
    /// (<see cref="CreationItems"/>, <see cref="LightItems"/>) down at the caster's feet;
    /// floating disc puts one on the caster.
    /// </summary>
    public static class CreationSpells
    {
        public const string CreateWaterSkill = "create water";

        /// <summary>The names of the spells that make an item, as the spell table spells them.</summary>
        public const string CreateFoodSkill = "create food";
        public const string CreateSpringSkill = "create spring";
        public const string FloatingDiscSkill = "floating disc";
        public const string ContinualLightSkill = "continual light";

        /// <summary>What the caster and those nearby are told of the item made.</summary>
        public const string SuddenlyAppears = "$p suddenly appears.";
        public const string FlowsFromTheGround = "$p flows from the ground.";
        public const string YouCreate = "You create $p.";
        public const string HasCreated = "$n has created $p.";

        public const string NotAContainer = "It is unable to hold water.";
        public const string OtherLiquid = "It contains some other liquid.";
        public const string AlreadyFull = "It is already full of water.";
        public const string IsFilled = "{0} is filled.";

        /// <summary>Create water wearing the skill name the columns file spells.</summary>
        public static SkillEffectEntry CreateWaterEntry =>
            new SkillEffectEntry { Name = CreateWaterSkill, Effect = CreateWater };

        /// <summary>Create food: a Magic Mushroom on the ground.</summary>
        public static SkillEffectEntry CreateFoodEntry => new SkillEffectEntry
        {
            Name = CreateFoodSkill,
            Effect = attempt => SetDown(attempt, CreationItems.MushroomVnum, 0, SuddenlyAppears),
        };

        /// <summary>Create spring: a magical spring on the ground, drying up after a tick a level.</summary>
        public static SkillEffectEntry CreateSpringEntry => new SkillEffectEntry
        {
            Name = CreateSpringSkill,
            Effect = attempt => SetDown(attempt, CreationItems.SpringVnum, attempt.Level, FlowsFromTheGround),
        };

        /// <summary>Continual light: a ball of light on the ground.</summary>
        public static SkillEffectEntry ContinualLightEntry => new SkillEffectEntry
        {
            Name = ContinualLightSkill,
            Effect = attempt => SetDown(attempt, Light.LightBallVnum, 0, SuddenlyAppears),
        };

        /// <summary>Floating disc: a disc floating by the caster that holds ten weight a level, each item up to five a level.</summary>
        public static SkillEffectEntry FloatingDiscEntry =>
            new SkillEffectEntry { Name = FloatingDiscSkill, Effect = FloatingDisc };

        /// <summary>The item of this number set down at the caster's feet, told to all nearby.</summary>
        private static SkillOutcome SetDown(SkillAttempt attempt, int vnum, int timer, string line)
        {
            SkillOutcome outcome = SkillOutcomes.New();
            Character caster = attempt.User;
            if (caster == null) return outcome;
            Item item = ItemCatalog.Create(vnum);
            if (item == null) return outcome;

            item.Timer = timer;
            Ground.Put(item, caster.X, caster.Y);
            Tell(outcome, attempt, line, line, item);
            outcome.Succeeded = true;
            return outcome;
        }

        private static SkillOutcome FloatingDisc(SkillAttempt attempt)
        {
            SkillOutcome outcome = SkillOutcomes.New();
            Character caster = attempt.User;
            if (caster == null) return outcome;
            Item disc = ItemCatalog.Create(CreationItems.DiscVnum);
            if (disc == null) return outcome;

            disc.Capacity = attempt.Level * CreationItems.CapacityPerLevel;
            disc.MaxItemWeight = attempt.Level * CreationItems.MaxItemPerLevel;
            caster.Inventory.Add(disc);
            Equipment.Wear(caster, disc, WearLocation.Float);
            Tell(outcome, attempt, YouCreate, HasCreated, disc);
            outcome.Succeeded = true;
            return outcome;
        }

        /// <summary>One line to the caster and another to everyone else nearby.</summary>
        private static void Tell(SkillOutcome outcome, SkillAttempt attempt, string toCaster, string toOthers, Item item)
        {
            Character caster = attempt.User;
            outcome.Messages.Add(To(caster, Act.Render(toCaster, caster, null, caster, null, null, item)));
            foreach (Character other in attempt.Nearby ?? Array.Empty<Character>())
            {
                if (other == null || ReferenceEquals(other, caster)) continue;
                outcome.Messages.Add(To(other, Act.Render(toOthers, caster, null, other, null, null, item)));
            }
        }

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
