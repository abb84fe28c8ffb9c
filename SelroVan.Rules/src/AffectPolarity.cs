using System;

namespace SelroVan.Rules
{
    public enum AffectPolarity
    {
        Hidden = 0,
        Helpful = 1,
        Harmful = 2,
    }

    /// <summary>
    /// Which bitvector an affect modifies. <see cref="Affects"/> is the
    /// default; <see cref="Immune"/>, <see cref="Resist"/> and
    /// <see cref="Vulnerable"/> are the immunity-family vectors.
    /// </summary>
    public enum AffectWhere
    {
        Affects = 0,    // TO_AFFECTS
        Object = 1,     // TO_OBJECT
        Immune = 2,     // TO_IMMUNE
        Resist = 3,     // TO_RESIST
        Vulnerable = 4, // TO_VULN
        Weapon = 5,     // TO_WEAPON
    }
}
