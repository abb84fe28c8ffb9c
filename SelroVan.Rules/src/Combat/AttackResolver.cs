using System;
using System.Collections.Generic;
using SelroVan.Rules.Progression;

namespace SelroVan.Rules.Combat
{
    /// <summary>
    /// One swing of one weapon: the to-hit roll against the victim's armour, then the damage
    /// dice scaled by the weapon skill, enhanced damage, a helpless victim, and the damage roll.
    /// The swing is worked out only; taking it off the victim is the caller's.
    /// </summary>
    public static class AttackResolver
    {
        /// <summary>Improvement difficulty of the weapon skills trained by swinging.</summary>
        public const int WeaponDifficulty = 5;

        /// <summary>The skill that adds to a hit's damage.</summary>
        public const string EnhancedDamage = "enhanced damage";

        /// <summary>The skill that steadies an off-hand swing.</summary>
        public const string DualWield = "dual wield";

        /// <summary>The character's hit roll, affects included.</summary>
        public static int HitRollOf(Character character)
        {
            return character == null ? 0 : character.EffectiveHitRoll;
        }

        /// <summary>The character's damage roll, affects included.</summary>
        public static int DamRollOf(Character character)
        {
            return character == null ? 0 : character.EffectiveDamRoll;
        }

        /// <summary>
        /// One swing of <paramref name="weapon"/> at <paramref name="victim"/>. An
        /// <paramref name="offHand"/> swing is held back by the dual wield skill. Weapon
        /// practice (and enhanced damage) learned on the way goes into
        /// <paramref name="learned"/>. <paramref name="noun"/> names the swing; null names it
        /// from the weapon.
        /// </summary>
        public static AttackResult OneHit(Character attacker, Character victim, WeaponProfile weapon,
            IRandomSource random, bool offHand, List<SkillLearned> learned, string noun)
        {
            var result = new AttackResult { DamageType = weapon.DamageType, Noun = noun ?? NounFor(weapon) };

            if (attacker == null || victim == null || random == null || ReferenceEquals(attacker, victim)
                || attacker.IsDead || victim.IsDead || attacker.Position < Position.Resting)
            {
                result.NoSwing = true;
                return result;
            }

            string weaponSkill = string.IsNullOrEmpty(weapon.SkillName) ? WeaponProfile.HandToHand : weapon.SkillName;
            int skill = 20 + SkillLookup.Of(attacker, weaponSkill);
            // An off-hand swing is no better than the dual wield that steadies it.
            if (offHand) skill = Math.Min(skill, 20 + SkillLookup.Of(attacker, DualWield));

            int thac0 = ToHit.Thac0(attacker, HitRollOf(attacker), skill);
            int armour = ToHit.VictimArmour(attacker, victim, weapon.DamageType);

            if (!ToHit.Lands(random.ToHitRoll(), thac0, armour))
            {
                SkillOutcomes.Learn(learned, attacker, weaponSkill, false, random, WeaponDifficulty);
                return result;
            }

            result.Hit = true;
            int damage = BaseDamage(attacker, weapon, skill, random);

            int enhanced = SkillLookup.Of(attacker, EnhancedDamage);
            if (enhanced > 0)
            {
                int roll = random.Percent();
                if (roll <= enhanced)
                {
                    SkillOutcomes.Learn(learned, attacker, EnhancedDamage, true, random, 6);
                    damage += 2 * (damage * roll / 300);
                }
            }

            // A sleeper is hit twice as hard, someone sitting or resting half again.
            if (victim.Position <= Position.Sleeping) damage *= 2;
            else if (victim.Position < Position.Fighting) damage = damage * 3 / 2;

            damage += DamRollOf(attacker) * Math.Min(100, skill) / 100;
            if (damage <= 0) damage = 1;

            result.Damage = damage;
            SkillOutcomes.Learn(learned, attacker, weaponSkill, true, random, WeaponDifficulty);
            return result;
        }

        /// <summary>
        /// The dice: a weapon's (or a creature's natural) dice, a player's weapon scaled by skill;
        /// a bare-handed player 1 + 4·skill% up to two thirds of their level by skill; a
        /// monster with nothing to roll, half its level to one and a half times it.
        /// </summary>
        private static int BaseDamage(Character attacker, WeaponProfile weapon, int skill, IRandomSource random)
        {
            if (!weapon.IsUnarmed)
            {
                int dice = random.Dice(weapon.DiceNumber, weapon.DiceSize);
                return attacker.IsNpc || weapon.IsNaturalAttack ? dice : dice * Math.Min(100, skill) / 100;
            }

            if (attacker.IsNpc)
                return random.Range(attacker.Level / 2, Math.Max(attacker.Level / 2, attacker.Level * 3 / 2));

            int low = 1 + 4 * skill / 100;
            int high = 2 * attacker.Level / 3 * skill / 100;
            return random.Range(low, Math.Max(low, high));
        }

        /// <summary>What a swing is called when it has no skill's name: by the weapon's damage.</summary>
        public static string NounFor(WeaponProfile weapon)
        {
            switch (weapon.DamageType)
            {
                case DamageClass.Slash: return "slash";
                case DamageClass.Pierce: return "pierce";
                case DamageClass.Fire: return "flame";
                case DamageClass.Cold: return "chill";
                case DamageClass.Lightning: return "shock";
                case DamageClass.Acid: return "acid";
                case DamageClass.Poison: return "bite";
                case DamageClass.Negative: return "drain";
                case DamageClass.Energy: return "blast";
                default: return weapon.IsUnarmed ? "punch" : "pound";
            }
        }
    }
}
