using System;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Combat
{
    /// <summary>
    /// The spells holy word and mass healing cast on each one they reach, and that anyone may
    /// cast: frenzy, bless and curse lay an affect, heal and refresh give back health and
    /// stamina.
    /// </summary>
    public static class BlessingSpells
    {
        /// <summary>The spells' names, as the spell table spells them.</summary>
        public const string FrenzySkill = "frenzy";
        public const string BlessSkill = "bless";
        public const string CurseSkill = "curse";
        public const string HealSkill = "heal";
        public const string RefreshSkill = "refresh";

        /// <summary>The health a heal gives back.</summary>
        public const int HealAmount = 100;

        /// <summary>What the target is told, and what the caster is told of one already under the spell.</summary>
        public const string HolyWrath = "You are filled with holy wrath!";
        public const string AlreadyFrenzied = "$N is already in a frenzy.";
        public const string FeelRighteous = "You feel righteous.";
        public const string AlreadyBlessed = "$N is already blessed.";
        public const string FeelUnclean = "You feel unclean.";
        public const string WarmFeeling = "A warm feeling fills your body.";
        public const string LessTired = "You feel less tired.";

        /// <summary>Frenzy, under its table name.</summary>
        public static SkillEffectEntry FrenzyEntry => new SkillEffectEntry { Name = FrenzySkill, Effect = Frenzy };

        /// <summary>Bless, under its table name.</summary>
        public static SkillEffectEntry BlessEntry => new SkillEffectEntry { Name = BlessSkill, Effect = Bless };

        /// <summary>Curse, under its table name.</summary>
        public static SkillEffectEntry CurseEntry => new SkillEffectEntry { Name = CurseSkill, Effect = Curse };

        /// <summary>Heal, under its table name.</summary>
        public static SkillEffectEntry HealEntry => new SkillEffectEntry { Name = HealSkill, Effect = Heal };

        /// <summary>Refresh, under its table name.</summary>
        public static SkillEffectEntry RefreshEntry => new SkillEffectEntry { Name = RefreshSkill, Effect = Refresh };

        /// <summary>A sixth of the level on hit and damage rolls, for a third of the level in ticks.</summary>
        private static SkillOutcome Frenzy(SkillAttempt attempt)
        {
            return LayOnce(attempt, FrenzySkill, AlreadyFrenzied, HolyWrath, attempt.Level / 3,
                (ApplyLocation.HitRoll, attempt.Level / 6), (ApplyLocation.DamRoll, attempt.Level / 6));
        }

        /// <summary>An eighth of the level on the hit roll and off the saving throw, for six ticks and one a level.</summary>
        private static SkillOutcome Bless(SkillAttempt attempt)
        {
            return LayOnce(attempt, BlessSkill, AlreadyBlessed, FeelRighteous, 6 + attempt.Level,
                (ApplyLocation.HitRoll, attempt.Level / 8), (ApplyLocation.SavingSpell, -(attempt.Level / 8)));
        }

        /// <summary>
        /// The spell's affect laid on the target, who is told <paramref name="told"/>; a target
        /// already under it is left as it is, and the caster told <paramref name="already"/>.
        /// </summary>
        private static SkillOutcome LayOnce(SkillAttempt attempt, string skill, string already, string told, int ticks,
            params (ApplyLocation Location, int Modifier)[] modifiers)
        {
            SkillOutcome outcome = SkillOutcomes.New();
            Character caster = attempt.User;
            Character target = attempt.Target;
            if (caster == null || target == null) return outcome;

            int type = SpellTable.IndexOf(skill);
            if (Affects.IsAffected(target, type))
            {
                outcome.Messages.Add(To(caster, Act.Render(already, caster, target, caster)));
                return outcome;
            }

            Lay(target, type, attempt.Level, ticks, AffFlags.None, modifiers);
            outcome.Messages.Add(To(target, told));
            outcome.Succeeded = true;
            return outcome;
        }

        /// <summary>
        /// The curse, which bars recall and gates: an eighth of the level off the hit roll and on
        /// the saving throw, for two ticks a level. The cursed already, or one who saves, is left
        /// as they are.
        /// </summary>
        private static SkillOutcome Curse(SkillAttempt attempt)
        {
            SkillOutcome outcome = SkillOutcomes.New();
            Character caster = attempt.User;
            Character target = attempt.Target;
            if (caster == null || target == null || attempt.Random == null) return outcome;

            if (target.IsAffectedBy(AffFlags.Curse)) return outcome;
            if (SavingThrows.Saves(attempt.Level, target, DamageClass.None, attempt.Random)) return outcome;

            Lay(target, SpellTable.IndexOf(CurseSkill), attempt.Level, 2 * attempt.Level, AffFlags.Curse,
                (ApplyLocation.HitRoll, -(attempt.Level / 8)), (ApplyLocation.SavingSpell, attempt.Level / 8));
            outcome.Messages.Add(To(target, FeelUnclean));
            outcome.Succeeded = true;
            return outcome;
        }

        /// <summary>A hundred health back, up to the most the target may have.</summary>
        private static SkillOutcome Heal(SkillAttempt attempt)
        {
            SkillOutcome outcome = SkillOutcomes.New();
            Character target = attempt.Target;
            if (attempt.User == null || target == null) return outcome;

            target.Health = Math.Min(target.Health + HealAmount, target.EffectiveMaxHealth);
            CombatState.UpdatePosition(target);
            outcome.Messages.Add(To(target, WarmFeeling));
            outcome.Succeeded = true;
            return outcome;
        }

        /// <summary>Stamina back by the level, up to the most the target may have.</summary>
        private static SkillOutcome Refresh(SkillAttempt attempt)
        {
            SkillOutcome outcome = SkillOutcomes.New();
            Character target = attempt.Target;
            if (attempt.User == null || target == null) return outcome;

            target.Stamina = Math.Min(target.Stamina + attempt.Level, target.MaxStamina);
            outcome.Messages.Add(To(target, LessTired));
            outcome.Succeeded = true;
            return outcome;
        }

        /// <summary>One affect of the spell for each location it modifies, all carrying the flag.</summary>
        private static void Lay(Character target, int type, int level, int ticks, AffFlags flag,
            params (ApplyLocation Location, int Modifier)[] modifiers)
        {
            foreach ((ApplyLocation location, int modifier) in modifiers)
            {
                Affects.Add(target, new CharacterAffect
                {
                    Type = type,
                    Level = level,
                    TimeRemaining = Affects.DurationToSeconds(ticks),
                    Location = location,
                    Modifier = modifier,
                    Bitvector = (int)flag,
                });
            }
        }

        private static AddressedMessage To(Character who, string line)
        {
            return new AddressedMessage(who, GameMessage.System(line));
        }
    }
}
