using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Combat
{
    /// <summary>
    /// Damage against a victim: the soft cap that flattens big hits, sanctuary's halving, and
    /// the victim's immunity, resistance and vulnerability to the kind of harm; then taking it
    /// off their health.
    /// </summary>
    public static class DamageResolver
    {
        /// <summary>Above this, damage counts half.</summary>
        public const int FirstCap = 35;

        /// <summary>Above this, what is left counts half again.</summary>
        public const int SecondCap = 80;

        /// <summary>
        /// Damage with its excess over 35 halved, and its excess over 80 halved again: 35 stays 35,
        /// 55 becomes 45, 185 becomes 80 + (110 - 80) / 2 = 95.
        /// </summary>
        public static int SoftCapped(int damage)
        {
            if (damage > FirstCap) damage = (damage - FirstCap) / 2 + FirstCap;
            if (damage > SecondCap) damage = (damage - SecondCap) / 2 + SecondCap;
            return damage;
        }

        /// <summary>What <paramref name="victim"/> would take from <paramref name="damage"/> of this kind.</summary>
        public static DamageResult Resolve(Character victim, int damage, DamageClass kind)
        {
            var result = new DamageResult();
            if (victim == null || damage <= 0) return result;

            int amount = SoftCapped(damage);
            if (victim.IsAffectedBy(AffFlags.Sanctuary)) amount /= 2;

            DamageFlags flag = kind.ToDamageFlags();
            if (flag != DamageFlags.None)
            {
                if ((victim.Immune & flag) != 0)
                {
                    amount = 0;
                }
                else if ((victim.Resist & flag) != 0)
                {
                    amount -= amount / 3;
                }
                else if ((victim.Vulnerable & flag) != 0)
                {
                    amount += amount / 2;
                }
            }

            result.Amount = amount;
            return result;
        }

        /// <summary>
        /// Takes the damage off the victim's health and sets their position from what is left.
        /// Returns whether it killed: a victim already dead is not killed again.
        /// </summary>
        public static bool Apply(Character victim, DamageResult damage)
        {
            if (victim == null || damage == null) return false;

            bool wasDead = victim.IsDead;
            victim.Health -= damage.Amount;
            CombatState.UpdatePosition(victim);

            return !wasDead && victim.IsDead;
        }
    }
}
