using System.Collections.Generic;
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Npc
{
    /// <summary>
    /// Why one combatant helps another, in check order.
    /// </summary>
    public enum AssistReason
    {
        /// <summary>Will not help.</summary>
        None,

        /// <summary>Helper has ASSIST_PLAYERS and the victim is a player within six levels.</summary>
        DefendingPlayer,

        /// <summary>Helper has ASSIST_ALL.</summary>
        Anyone,

        /// <summary>Both are mobiles of the same group.</summary>
        SameGroup,

        /// <summary>Helper has ASSIST_RACE and helper and ally are of the same race.</summary>
        SameRace,

        /// <summary>Helper has ASSIST_ALIGN and helper and ally share a good/evil/neutral band.</summary>
        SameAlignment,

        /// <summary>Helper has ASSIST_VNUM and helper and ally are instances of the same mob.</summary>
        SameKind,
    }

    /// <summary>
    /// A mobile's reasons to join a fight. Apart from defending a player, each reason is
    /// also gated by a roll per helper, so a pack that matches in full still helps at random
    /// rather than all at once.
    /// </summary>
    public static class Assist
    {
        /// <summary>The most a helper's level may trail a player's victim by for ASSIST_PLAYERS.</summary>
        public const int GuardLevelAllowance = 6;

        /// <summary>
        /// The hard gates: a living mobile, not already in combat, not charmed, awake.
        /// </summary>
        public static bool CanAssist(Character helper)
        {
            if (helper == null || !helper.IsNpc || !helper.IsAlive)
            {
                return false;
            }
            if (helper.Fighting != null || helper.IsAffectedBy(AffFlags.Charm))
            {
                return false;
            }
            // Sleeping and the positions ranked below it cannot help.
            return helper.Position > Position.Sleeping;
        }

        /// <summary>
        /// Whether a helper with a reason to join does so this turn: one in two.
        /// </summary>
        public static bool RollsToAct(IRandomSource random) => random.Bits(1) != 0;

        /// <summary>
        /// Why <paramref name="helper"/> would join the fight <paramref name="victim"/> is in,
        /// on the side of <paramref name="ally"/>. When the ally is a player the only such
        /// reason is that players are to be defended.
        /// </summary>
        public static AssistReason ReasonToJoin(Character helper, Character ally, Character victim)
        {
            // A character never helps itself or fights on the side against itself.
            if (!CanAssist(helper) || ally == null || victim == null || ReferenceEquals(helper, ally)
                || ReferenceEquals(helper, victim))
            {
                return AssistReason.None;
            }
            if (!victim.IsAlive)
            {
                return AssistReason.None;
            }

            if (!ally.IsNpc)
            {
                // With a player ally, only the defence of players can apply: a helper of level 10
                // defends against victims up to level 15, not 16.
                return helper.OffenceFlags.HasFlag(OffFlags.AssistPlayers)
                       && helper.Level + GuardLevelAllowance > victim.Level
                    ? AssistReason.DefendingPlayer
                    : AssistReason.None;
            }
            // Charmed mobile allies get no help from any of the reasons below.
            if (ally.IsAffectedBy(AffFlags.Charm))
            {
                return AssistReason.None;
            }

            // The order of these checks decides which reason is reported when several match; only
            // DefendingPlayer changes how Responders treats it.
            if (helper.OffenceFlags.HasFlag(OffFlags.AssistAll))
            {
                return AssistReason.Anyone;
            }
            // Group 0 means no group, so two ungrouped mobiles are not treated as kin.
            if (helper.MobGroup != 0 && helper.MobGroup == ally.MobGroup)
            {
                return AssistReason.SameGroup;
            }
            // Both an empty helper race and a differing ally race fail the check; comparison
            // ignores case.
            if (helper.OffenceFlags.HasFlag(OffFlags.AssistRace)
                && !string.IsNullOrEmpty(helper.RaceName)
                && string.Equals(helper.RaceName, ally.RaceName, System.StringComparison.OrdinalIgnoreCase))
            {
                return AssistReason.SameRace;
            }
            if (helper.OffenceFlags.HasFlag(OffFlags.AssistAlign) && SameAlignmentBand(helper, ally))
            {
                return AssistReason.SameAlignment;
            }
            // Vnum 0 is excluded the same way as group 0.
            if (helper.OffenceFlags.HasFlag(OffFlags.AssistVnum) && helper.MobVnum != 0
                && helper.MobVnum == ally.MobVnum)
            {
                return AssistReason.SameKind;
            }
            return AssistReason.None;
        }

        /// <summary>
        /// Whether both characters are good, both evil or both neutral.
        /// </summary>
        private static bool SameAlignmentBand(Character a, Character b)
        {
            // && binds tighter than ||, so this reads as three paired bands.
            return a.IsGood && b.IsGood || a.IsEvil && b.IsEvil || a.IsNeutral && b.IsNeutral;
        }

        /// <summary>
        /// The helpers that join, in candidate order: those defending a player always, the
        /// others only when they clear <see cref="RollsToAct"/>.
        /// </summary>
        public static List<Character> Responders(Character ally, Character victim,
            IReadOnlyList<Character> candidates, IRandomSource random)
        {
            var joiners = new List<Character>();
            if (candidates == null || random == null)
            {
                return joiners;
            }
            foreach (Character candidate in candidates)
            {
                // ReasonToJoin screens out unfit helpers, so Responders need not check CanAssist
                // itself.
                switch (ReasonToJoin(candidate, ally, victim))
                {
                    case AssistReason.None:
                        break;
                    case AssistReason.DefendingPlayer:
                        // A helper defending a player always joins, without the roll.
                        joiners.Add(candidate);
                        break;
                    default:
                        // Each other helper draws its own roll, so on average half of a matching
                        // pack joins.
                        if (RollsToAct(random))
                        {
                            joiners.Add(candidate);
                        }
                        break;
                }
            }
            return joiners;
        }
    }
}
