using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Npc
{
    /// <summary>
    /// Whether an aggressive monster attacks, and whom.
    /// </summary>
    public static class Aggression
    {
        /// <summary>The most a victim may out-level the monster by before the victim is walked past.</summary>
        public const int LevelGap = 10;

        /// <summary>
        /// Whether the monster is in a state to start a fight: an aggressive, living,
        /// awake mobile that is not already fighting, calmed or charmed.
        /// </summary>
        public static bool CanAggress(Character monster)
        {
            if (monster == null || !monster.IsNpc)
            {
                return false;
            }
            if ((monster.ActFlags & ActFlags.Aggressive) == 0)
            {
                return false;
            }
            if (monster.Fighting != null)
            {
                return false;
            }
            if (!monster.IsAlive)
            {
                return false;
            }
            // Sleeping and every position ranked below it do not start fights; the check depends
            // on the enum's order.
            if (monster.Position <= Position.Sleeping)
            {
                return false;
            }
            if (monster.IsAffectedBy(AffFlags.Calm))
            {
                return false;
            }
            if (monster.IsAffectedBy(AffFlags.Charm))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Whether the candidate may be attacked: a living player below level 71, not more
        /// than <see cref="LevelGap"/> levels above the monster, and not awake when the
        /// monster is wimpy.
        /// </summary>
        public static bool IsValidTarget(Character monster, Character candidate)
        {
            if (candidate == null || candidate.IsNpc || !candidate.IsAlive)
            {
                return false;
            }
            // Immortals are never attacked.
            if (candidate.Level >= 71)
            {
                return false;
            }
            // A monster of level 20 still attacks a level 30 victim but not a level 31 one.
            if (monster.Level < candidate.Level - LevelGap)
            {
                return false;
            }
            // A wimpy monster only attacks sleeping victims.
            if ((monster.ActFlags & ActFlags.Wimpy) != 0 && candidate.Position > Position.Sleeping)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Whether the monster acts this turn: one turn in two.
        /// </summary>
        public static bool RollsToAct(IRandomSource random)
        {
            // One random bit: a 50% chance.
            return random.Bits(1) != 0;
        }

        /// <summary>
        /// Picks one valid victim at random, each with the same chance, or null when there
        /// is none or the monster cannot aggress.
        /// </summary>
        public static Character ChooseVictim(Character monster, System.Collections.Generic.IReadOnlyList<Character> candidates,
            IRandomSource random)
        {
            // Returns null for any missing input rather than throwing.
            if (!CanAggress(monster) || candidates == null || random == null)
            {
                return null;
            }

            Character best = null;
            int seen = 0;
            for (int i = 0; i < candidates.Count; i++)
            {
                Character candidate = candidates[i];
                if (!IsValidTarget(monster, candidate))
                {
                    continue;
                }
                // A reservoir draw: the n-th valid candidate replaces the pick with
                // probability 1/n.
                if (random.Range(0, seen) == 0)
                {
                    best = candidate;
                }
                // Counts only valid candidates, so invalid ones do not dilute the odds.
                seen++;
            }
            return best;
        }
    }
}
