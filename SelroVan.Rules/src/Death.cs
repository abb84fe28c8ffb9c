namespace SelroVan.Rules
{
    using System;
    using System.Collections.Generic;
    using SelroVan.Rules.Flags;
    using SelroVan.Rules.Items;
    using SelroVan.Rules.Tables;

    /// <summary>
    /// What death does to a character, kept apart from anything that needs a
    /// connection or the world, so tests can reach it.
    /// </summary>
    public static class Death
    {
        /// <summary>
        /// What a character is left with once they are not dead any more: every
        /// affect removed, the armour put back to a flat 100, the position set to
        /// resting, health, mana and stamina raised to at least one, and the
        /// equipment bonuses recomputed.
        /// </summary>
        public static void Revive(Character victim)
        {
            if (victim == null)
                return;

            // Iterates a copy because Affects.Remove may change the list being walked.
            foreach (CharacterAffect affect in victim.Affects.ToArray())
                Affects.Remove(victim, affect);

            // Cleared again after the removals so nothing survives, whatever Remove left behind.
            victim.Affects.Clear();
            // The cache must be rebuilt after the affects go, or stale affect bits would outlive
            // them.
            victim.RecomputeAffectCache();

            for (int i = 0; i < victim.Armour.Length; i++)
                victim.Armour[i] = Character.UnarmouredClass;

            victim.Position = Position.Resting;
            // Raises only a pool at zero or below; a positive pool is left as it was.
            victim.Health = Math.Max(1, victim.Health);
            victim.Mana = Math.Max(1, victim.Mana);
            victim.Stamina = Math.Max(1, victim.Stamina);

            // Runs last so equipment bonuses are laid over the reset armour rather than
            // overwritten by it.
            Equipment.Recompute(victim);
        }

        /// <summary>
        /// Where a kingdom's dead wake up, or null when the kingdom has no such place.
        /// </summary>
        public static System.Nullable<(float x, float y)> HomeFor(Kingdom kingdom)
            => KingdomRooms.DeathPosition(kingdom);
    }
}
