/*
 * Builds an admin line for a skill use while CommandLog is watching the user. It turns a
 * SkillResult into a short verdict: casting, a refusal or a non-firing with its message, a bare ok
 * or no effect, or the target's name with the damage dealt and any kill.
 */
using SelroVan.Rules.Commands;
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Combat
{
    // Says, in the admin's scrollback, what a character did with a skill.
    public static class SkillAudit
    {
        public const string Format = "Skill {0}: {1} -> {2}";

        /// <returns>
        /// The admin line, or null if nobody is watching `user`.
        /// </returns>
        public static string LineFor(Character user, SkillResult result)
        {
            if (user == null) { return null; }
            if (!CommandLog.Watching(user)) { return null; }

            return string.Format(
                Format, user.Name, result.Skill ?? "?", Describe(result));
        }

        private static string Describe(SkillResult result)
        {
            // A started cast is reported before any fired or refused state is examined.
            if (result.Started) { return "casting"; }

            if (!result.Fired)
            {
                string why = string.IsNullOrEmpty(result.Message)
                    ? "(silently)" : result.Message;

                if (result.Refusal != SkillRefusal.None)
                {
                    return string.Format("refused ({0}): {1}", result.Refusal, why);
                }

                return "did not fire: " + why;
            }

            string target = result.Target == null ? null : result.Target.Name;

            if (target == null)
            {
                // With no target, the verdict rests on Succeeded alone.
                return result.Outcome.Succeeded ? "ok" : "fired, no effect";
            }

            string damage = result.Outcome.Damage > 0
                ? result.Outcome.Damage + " damage" : "no damage";

            // A fired hit on a target named guard, dealing 12 damage and killing it, ends the line
            // with "guard, 12 damage, killed".
            return result.Outcome.Killed
                ? target + ", " + damage + ", killed"
                : target + ", " + damage;
        }
    }
}
