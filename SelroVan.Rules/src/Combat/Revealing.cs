using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Combat
{
    // A hostile swing gives the attacker away: every affect that keeps them
    // invisible is struck.
    public static class Revealing
    {
        /// <summary>
        /// Not used anywhere in the code shown.
        /// </summary>
        public const string FadesIntoExistence = "{0} fades into existence.";

        /// <summary>
        /// Removes AFF_INVISIBLE from the attacker - both the spell affect
        /// that carried it and the racial one - and returns whether there was
        /// anything to remove.
        /// </summary>
        public static bool WhenAttacking(Character attacker)
        {
            if (attacker == null) { return false; }
            // Checks the combined flag first, so the return value tells whether anything was in
            // fact struck.
            if (!attacker.IsAffectedBy(AffFlags.Invisible)) { return false; }

            // Any affect carrying the invisible bit goes, together with everything else that
            // affect grants.
            attacker.Affects.RemoveAll(
                affect => (affect.Bitvector & (long)AffFlags.Invisible) != 0);

            attacker.SelfAffects &= ~AffFlags.Invisible;
            attacker.RaceAffects &= ~AffFlags.Invisible;
            attacker.RecomputeAffectCache();
            return true;
        }
    }
}
