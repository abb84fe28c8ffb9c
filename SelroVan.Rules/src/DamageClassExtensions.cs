/*
 * Maps each combat damage class to the one flag bit of the same name, the bit that the immunity,
 * resistance and vulnerability sets on a character (such as Character.Immune, Resist and
 * Vulnerable) are tested against. It is a single switch with no state, so it can be called at any
 * time.
 */
using SelroVan.Rules.Flags;

namespace SelroVan.Rules
{
    /// <summary>Converts combat damage classes to protection and vulnerability flags.</summary>
    public static class DamageClassExtensions
    {
        /// <summary>The immunity, resistance and vulnerability bit this damage class is tested against.</summary>
        public static DamageFlags ToDamageFlags(this DamageClass damageClass)
        {
            // Cases pair values by name, not by numeric value, so DamageClass and DamageFlags need
            // not share ordering or bit layout.
            switch (damageClass)
            {
                case DamageClass.Bash:
                    return DamageFlags.Bash;
                case DamageClass.Pierce:
                    return DamageFlags.Pierce;
                case DamageClass.Slash:
                    return DamageFlags.Slash;
                case DamageClass.Fire:
                    return DamageFlags.Fire;
                case DamageClass.Cold:
                    return DamageFlags.Cold;
                case DamageClass.Lightning:
                    return DamageFlags.Lightning;
                case DamageClass.Acid:
                    return DamageFlags.Acid;
                case DamageClass.Poison:
                    return DamageFlags.Poison;
                case DamageClass.Negative:
                    return DamageFlags.Negative;
                case DamageClass.Holy:
                    return DamageFlags.Holy;
                case DamageClass.Energy:
                    return DamageFlags.Energy;
                case DamageClass.Mental:
                    return DamageFlags.Mental;
                case DamageClass.Disease:
                    return DamageFlags.Disease;
                case DamageClass.Drowning:
                    return DamageFlags.Drowning;
                case DamageClass.Light:
                    return DamageFlags.Light;
                case DamageClass.Charm:
                    return DamageFlags.Charm;
                case DamageClass.Sound:
                    return DamageFlags.Sound;
                // Any damage class without a case here yields None, so no protection or
                // vulnerability bit on the target applies to it.
                default:
                    return DamageFlags.None;
            }
        }
    }
}
