using System;

namespace SelroVan.Rules.Flags
{
    /// <summary>
    /// Conversion helpers for <see cref="WeaponType"/>. The elemental
    /// weapon flags name the same energies as the damage flags, so a
    /// weapon's blow carries the matching damage type without a
    /// separate lookup table.
    /// </summary>
    public static class WeaponTypeExtensions
    {
        /// <summary>
        /// Damage flags implied by a weapon's elemental type.
        /// </summary>
        public static DamageFlags ToDamageFlags(this WeaponType type)
        {
            // Several elemental bits combine, so a flaming frost weapon deals both Fire and Cold.
            DamageFlags flags = DamageFlags.None;

            if ((type & WeaponType.Flaming) != 0)
                flags |= DamageFlags.Fire;

            if ((type & WeaponType.Frost) != 0)
                flags |= DamageFlags.Cold;

            if ((type & WeaponType.Shocking) != 0)
                flags |= DamageFlags.Lightning;

            if ((type & WeaponType.Poison) != 0)
                flags |= DamageFlags.Poison;

            return flags;
        }
    }
}
