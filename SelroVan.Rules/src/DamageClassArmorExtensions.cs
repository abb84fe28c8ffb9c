namespace SelroVan.Rules
{
    /// <summary>Maps combat damage classes to the armour category they erode.</summary>
    public static class DamageClassArmorExtensions
    {
        /// <summary>The armour category this damage class wears down.</summary>
        public static ArmorCategory ToArmorCategory(this DamageClass damageClass)
        {
            // Every damage class other than pierce, bash and slash erodes the exotic category.
            switch (damageClass)
            {
                case DamageClass.Pierce:
                    return ArmorCategory.Pierce;
                case DamageClass.Bash:
                    return ArmorCategory.Bash;
                case DamageClass.Slash:
                    return ArmorCategory.Slash;
                default:
                    return ArmorCategory.Exotic;
            }
        }
    }
}
