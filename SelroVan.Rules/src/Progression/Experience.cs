using System;

namespace SelroVan.Rules.Progression
{
    /// <summary>
    /// What a kill is worth: the reward to one character alone, and her part of it when the
    /// kill is shared over a group's levels.
    /// </summary>
    public static class Experience
    {
        /// <summary>
        /// The base reward by how many levels the victim stands above the gainer, from nine
        /// below (index 0) to four above (index 13). Further below gives nothing; further above
        /// adds twenty a level.
        /// </summary>
        private static readonly int[] BaseByGap = { 1, 2, 5, 9, 11, 22, 33, 50, 66, 83, 99, 121, 143, 165 };

        /// <summary>
        /// The reward for <paramref name="gainer"/> killing <paramref name="victim"/> alone:
        /// the base for the level gap (a mobile counts at most
        /// <see cref="Character.NpcExperienceMaxLevel"/>), raised at the first levels, cut past
        /// level 35, then varied by a quarter either way.
        /// </summary>
        public static long RewardFor(Character gainer, Character victim, IRandomSource random)
        {
            if (gainer == null || victim == null || random == null)
            {
                return 0;
            }
            if ((victim.ActFlags & Flags.ActFlags.NoExperience) != 0)
            {
                return 0;
            }

            int victimLevel = victim.IsNpc ? Math.Min(victim.Level, Character.NpcExperienceMaxLevel) : victim.Level;
            int gap = victimLevel - gainer.Level;

            int reward;
            if (gap < -9) reward = 0;
            else if (gap > 4) reward = 160 + 20 * (gap - 4);
            else reward = BaseByGap[gap + 9];

            // The first levels learn faster, the high ones slower.
            if (gainer.Level < 6) reward = 10 * reward / (gainer.Level + 4);
            if (gainer.Level > 35) reward = 15 * reward / (gainer.Level - 25);

            if (reward <= 0)
            {
                return 0;
            }
            return random.Range(reward * 3 / 4, reward * 5 / 4);
        }

        /// <summary>
        /// A member's part of a shared reward: in proportion to her level among the group's
        /// levels. A member alone (her level as the group's) keeps the whole.
        /// </summary>
        public static long ApplyGroupSplit(long reward, int memberLevel, int groupLevels)
        {
            return reward * memberLevel / Math.Max(1, groupLevels);
        }
    }
}
