using System;
using System.Collections.Generic;

namespace SelroVan.Rules.Combat
{
    /// <summary>
    /// When each skill may next be used, and the global cooldown every use starts. Times are in
    /// seconds of whatever clock the caller passes as <c>now</c>; skill names compare without
    /// case.
    /// </summary>
    public sealed class SkillCooldowns
    {
        private readonly Dictionary<string, float> readyAt = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
        private float globalReadyAt;

        /// <summary>
        /// Starts a skill's own cooldown. A cooldown already running longer is kept, so a short
        /// use cannot cut a long one.
        /// </summary>
        public void Begin(string skill, float seconds, float now)
        {
            if (string.IsNullOrEmpty(skill) || seconds <= 0f) return;
            float until = now + seconds;
            if (readyAt.TryGetValue(skill, out float current) && current >= until) return;
            readyAt[skill] = until;
        }

        /// <summary>Starts the global cooldown, keeping one that already runs longer.</summary>
        public void BeginGlobal(float seconds, float now)
        {
            if (seconds <= 0f) return;
            float until = now + seconds;
            if (until > globalReadyAt) globalReadyAt = until;
        }

        /// <summary>Seconds left on a skill's own cooldown; 0 when it is ready.</summary>
        public float RemainingOn(string skill, float now)
        {
            if (string.IsNullOrEmpty(skill) || !readyAt.TryGetValue(skill, out float until)) return 0f;
            return until > now ? until - now : 0f;
        }

        /// <summary>Seconds left on the global cooldown; 0 when it is over.</summary>
        public float GlobalRemaining(float now)
        {
            return globalReadyAt > now ? globalReadyAt - now : 0f;
        }
    }
}
