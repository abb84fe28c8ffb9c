using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Combat
{
    /// <summary>
    /// A combat round of one attacker's blows: the main hand; the off hand when it holds a
    /// weapon; an extra blow for haste (or a fast monster); then the second, third and fourth
    /// attack skills, each rarer than the last and halved again when slowed. The round stops
    /// at the first blow that kills.
    /// </summary>
    public static class MultiHit
    {
        /// <summary>The skill of a second blow a round.</summary>
        public const string SecondAttack = "second attack";

        /// <summary>The skill of a third blow a round.</summary>
        public const string ThirdAttack = "third attack";

        /// <summary>The skill of a fourth blow a round.</summary>
        public const string FourthAttack = "fourth attack";

        /// <summary>Improvement difficulty of the extra-attack skills.</summary>
        public const int ExtraAttackDifficulty = 5;

        /// <summary>One round of <paramref name="attacker"/>'s blows at <paramref name="target"/>, applied.</summary>
        public static RoundResult ResolveRound(Character attacker, Character target, IRandomSource random)
        {
            var round = new RoundResult();
            if (attacker == null || target == null || random == null) return round;
            // Someone asleep or worse does not swing; one knocked down to resting still does.
            if (attacker.Position < Position.Resting) return round;

            if (!Swing(round, attacker, target, attacker.MainHand, false, random)) return round;

            if (!attacker.OffHand.IsUnarmed && !Swing(round, attacker, target, attacker.OffHand, true, random)) return round;

            bool fast = attacker.IsAffectedBy(AffFlags.Haste) || (attacker.IsNpc && (attacker.OffenceFlags & OffFlags.Fast) != 0);
            if (fast && !Swing(round, attacker, target, attacker.MainHand, false, random)) return round;

            bool slowed = attacker.IsAffectedBy(AffFlags.Slow);
            if (!Extra(round, attacker, target, SecondAttack, 2, slowed, random)) return round;
            if (!Extra(round, attacker, target, ThirdAttack, 4, slowed, random)) return round;
            Extra(round, attacker, target, FourthAttack, 6, slowed, random);
            return round;
        }

        /// <summary>An extra attack: the skill divided by <paramref name="divisor"/> (twice that when slowed) against a percentage roll.</summary>
        private static bool Extra(RoundResult round, Character attacker, Character target, string skillName,
            int divisor, bool slowed, IRandomSource random)
        {
            int skill = SkillLookup.Of(attacker, skillName);
            if (skill <= 0) return true;

            int chance = skill / (slowed ? divisor * 2 : divisor);
            if (random.Percent() >= chance)
            {
                SkillOutcomes.Learn(round.Learned, attacker, skillName, false, random, ExtraAttackDifficulty);
                return true;
            }

            SkillOutcomes.Learn(round.Learned, attacker, skillName, true, random, ExtraAttackDifficulty);
            return Swing(round, attacker, target, attacker.MainHand, false, random);
        }

        /// <summary>One blow, applied; false once the round is over (the target died or nobody could swing).</summary>
        private static bool Swing(RoundResult round, Character attacker, Character target, WeaponProfile weapon,
            bool offHand, IRandomSource random)
        {
            AttackResult swing = AttackResolver.OneHit(attacker, target, weapon, random, offHand, round.Learned, null);
            if (swing.NoSwing) return false;

            if (swing.Hit)
            {
                DamageResult damage = DamageResolver.Resolve(target, swing.Damage, swing.DamageType);
                // What is told is what the target took.
                swing.Damage = damage.Amount;
                round.TotalDamage += damage.Amount;
                if (DamageResolver.Apply(target, damage)) round.Killed = true;
            }

            // A blow gives the attacker away.
            Revealing.WhenAttacking(attacker);
            round.Attacks.Add(swing);
            return !round.Killed;
        }
    }
}
