using System.Collections.Generic;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Progression;

namespace SelroVan.Rules.Combat
{
    /// <summary>The pieces every skill effect builds its outcome from.</summary>
    public static class SkillOutcomes
    {
        /// <summary>An outcome that has done nothing yet, with its lists ready.</summary>
        public static SkillOutcome New()
        {
            return new SkillOutcome
            {
                Messages = new List<AddressedMessage>(),
                Learned = new List<SkillLearned>(),
            };
        }

        /// <summary>
        /// Deals <paramref name="damage"/> of <paramref name="kind"/> from <paramref name="user"/>'s
        /// <paramref name="skillName"/> to <paramref name="victim"/>: the victim's protections
        /// apply, the blow is told to both, and <see cref="SkillOutcome.Damage"/> and
        /// <see cref="SkillOutcome.Killed"/> are set to this blow's (overwriting an earlier one's).
        /// </summary>
        public static void Damage(ref SkillOutcome outcome, Character user, Character victim, string skillName,
            int damage, DamageClass kind = DamageClass.None)
        {
            if (victim == null) return;
            if (outcome.Messages == null) outcome.Messages = new List<AddressedMessage>();

            DamageResult result = DamageResolver.Resolve(victim, damage, kind);
            bool killed = DamageResolver.Apply(victim, result);

            outcome.Damage = result.Amount;
            outcome.Killed = killed;
            outcome.Messages.AddRange(CombatNarrator.NarrateHit(user, victim, skillName, result.Amount));
        }

        /// <summary>
        /// Rolls for <paramref name="who"/> to improve <paramref name="skillName"/> after a use,
        /// recording an improvement in <paramref name="into"/>.
        /// </summary>
        public static SkillGain Learn(List<SkillLearned> into, Character who, string skillName, bool success,
            IRandomSource random, int difficulty = 1)
        {
            if (who == null || random == null) return default(SkillGain);
            return SkillImprovement.Improve(who, skillName, success, difficulty, random, into);
        }
    }
}
