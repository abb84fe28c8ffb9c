using System;
using System.Collections.Generic;
using SelroVan.Rules;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Commands;
using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>The client's view of its own skill toolbar and cooldowns.</summary>
    public static class ClientSkillState
    {
        private static readonly List<ToolbarAction> slots = new List<ToolbarAction>();

        // Cooldown state is plain C# (no MonoBehaviour needed).
        // Fresh per client; replaced by Clear so a new session starts
        // without the previous one's cooldowns running.
        public static SkillCooldowns Cooldowns { get; private set; } = new SkillCooldowns();

        public static event Action SlotsChanged;

        /// <summary>The local player's combat strategy, as the server last told it.</summary>
        public static Strategy Strategy { get; private set; }

        /// <summary>Raised when the local player's strategy changes.</summary>
        public static event Action StrategyChanged;

        /// <summary>Takes the strategy the server sent, telling listeners when it moved.</summary>
        public static void SetStrategy(Strategy strategy)
        {
            if (strategy == Strategy) return;
            Strategy = strategy;
            StrategyChanged?.Invoke();
        }

        public static IReadOnlyList<ToolbarAction> Slots => slots;

        public static void SetSlots(IEnumerable<ToolbarAction> actions)
        {
            slots.Clear();
            if (actions != null) slots.AddRange(actions);
            SlotsChanged?.Invoke();
        }

        public static void Spend(string skillName, float seconds, float globalSeconds, float now)
        {
            Cooldowns.Begin(skillName, seconds, now);
            Cooldowns.BeginGlobal(globalSeconds, now);
            // Lengths are only remembered for positive durations, so a zero-length spend keeps the
            // previous length for the sweep.
            if (!string.IsNullOrEmpty(skillName) && seconds > 0) lengths[skillName] = seconds;
            if (globalSeconds > 0) globalLength = globalSeconds;
        }

        /// <summary>A cooldown's overlay is a fraction of its own length: this
        /// is that length, remembered from the last Spend of the skill.</summary>
        private static readonly System.Collections.Generic.Dictionary<string, float> lengths =
            new System.Collections.Generic.Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
        private static float globalLength;

        /// <summary>"Blessing" and "blessing" are the same skill: lengths are
        /// looked up without regard to case.</summary>
        public static float SweepFraction(string skillName, float now)
        {
            float length;
            // The sweep is the larger of the skill's own fraction and the global one: 1 s left of
            // a 4 s skill (0.25) under 0.5 s left of a 1 s global (0.5) shows 0.5.
            return Math.Max(
                Fraction(Cooldowns.RemainingOn(skillName, now),
                         lengths.TryGetValue(skillName ?? string.Empty, out length) ? length : 0),
                Fraction(Cooldowns.GlobalRemaining(now), globalLength));
        }

        /// <summary>0 for a skill that has never been spent.</summary>
        public static float CooldownLength(string skillName)
            => string.IsNullOrEmpty(skillName)
               ? 0
               : lengths.TryGetValue(skillName, out float seconds) ? seconds : 0;

        /// <summary>
        /// Returns 0 when nothing remains or no length is known, so an unspent skill shows no
        /// sweep. Clamped to 1, so a cooldown longer than the remembered length shows a full sweep:
        /// 6 s left on a 4 s length gives 1, not 1.5.
        /// </summary>
        private static float Fraction(float remaining, float length)
            => remaining <= 0 || length <= 0 ? 0 : Mathf.Min(1, remaining / length);

        // The client's own cast, mirrored so the toolbar can show its
        // progress. This is display state only.
        public static string CastingSkill { get; private set; }
        public static float CastStartedAt { get; private set; }
        public static float CastEndsAt { get; private set; }

        public static bool IsCasting => !string.IsNullOrEmpty(CastingSkill);

        /// <summary>Where along the cast <paramref name="now"/> falls, 0 at the
        /// start of the windup and 1 at completion, clamped at both ends so a
        /// frame drawn a moment late cannot overshoot.</summary>
        public static float CastProgress(float now)
        {
            float total = CastEndsAt - CastStartedAt;
            // A zero or inverted cast window counts as already complete rather than dividing by
            // zero.
            if (total <= 0) return 1;

            // A cast from 10 to 12 drawn at 11 gives 0.5.
            float fraction = (now - CastStartedAt) / total;
            return fraction < 0 ? 0 : fraction > 1 ? 1 : fraction;
        }

        public static void BeginCast(string skillName, float startedAt, float endsAt)
        {
            CastingSkill = skillName;
            CastStartedAt = startedAt;
            CastEndsAt = endsAt;
        }

        /// <summary>
        /// Only the skill name is cleared; IsCasting reads it, so the start and end times left
        /// behind are ignored.
        /// </summary>
        public static void EndCast() => CastingSkill = null;

        public static void Clear()
        {
            slots.Clear();
            // A new SkillCooldowns instance replaces the old one, so timers from the previous
            // session stop counting.
            Cooldowns = new SkillCooldowns();
            CastingSkill = null;
            lengths.Clear();
            globalLength = 0;
            // Listeners are told after every field is reset, so they never read a half-cleared
            // state.
            SlotsChanged?.Invoke();
        }
    }
}
