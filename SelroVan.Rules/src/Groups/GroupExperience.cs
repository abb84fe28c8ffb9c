using System.Collections.Generic;
using SelroVan.Rules.Progression;

namespace SelroVan.Rules.Groups
{
    /// <summary>
    /// The rule by which a group shares out what a kill was worth.
    ///
    /// A member twenty or more levels above or below the leader gets nothing. Every other member
    /// gets what the kill was worth to her, split over the group's levels, and divided by the
    /// level gap when she stands ten or more levels from the leader.
    /// </summary>
    public static class GroupExperience
    {
        /// <summary>How many levels apart from the leader a member may stand before the group no longer reaches her.</summary>
        public const int ExclusionGap = 20;

        /// <summary>Levels from the leader at which a member's share is divided by the gap.</summary>
        public const int PenaltyGap = 10;

        /// <summary>
        /// The shares of a kill for the players in the killer's group, each tested against the
        /// leader as described at the head of the type.
        /// </summary>
        public static List<GroupShare> SharesFor(Character killer, Character victim, IRandomSource random)
        {
            var shares = new List<GroupShare>();
            if (killer == null || victim == null || random == null)
                return shares;

            IReadOnlyList<Character> members = Grouping.MembersWith(killer);
            // Levels are summed over everyone, NPCs at half and excluded players included, so the
            // split divisor counts all of them.
            int levels = PlayerGroup.LevelsOf(members);
            // Outside a group the killer is her own leader, so her gap is zero.
            Character leader = killer.Group != null ? killer.Group.Leader : killer;

            foreach (Character member in members)
            {
                if (member == null || member.IsNpc)
                    continue;

                var share = new GroupShare { Member = member };
                int gap = member.Level - leader.Level;

                // past the group's reach entirely
                if (gap >= ExclusionGap)
                {
                    share.Refusal = GroupShareRefusal.TooHighForThisGroup;
                    shares.Add(share);
                    continue;
                }

                if (gap <= -ExclusionGap)
                {
                    share.Refusal = GroupShareRefusal.TooLowForThisGroup;
                    shares.Add(share);
                    continue;
                }

                // the deed is worked out on the member's own terms first -- what it would have
                // been worth to her alone
                long reward = Experience.RewardFor(member, victim, random);
                if (reward <= 0)
                {
                    share.Refusal = GroupShareRefusal.NotEligible;
                    shares.Add(share);
                    continue;
                }

                // then it is divided between the group's levels
                reward = Experience.ApplyGroupSplit(reward, member.Level, levels);

                // then the group's own say on it, for a member well below or above the leader
                if (gap <= -PenaltyGap)
                    reward /= leader.Level - member.Level;
                else if (gap >= GroupExperience.PenaltyGap)
                    reward /= member.Level - leader.Level;

                share.Experience = reward;

                shares.Add(share);
            }

            return shares;
        }
    }
}
