namespace SelroVan.Rules.Combat
{
    /// <summary>What the skills that knock an opponent off balance do to them.</summary>
    public static class ControlSkills
    {
        /// <summary>
        /// Dazes <paramref name="target"/> for <paramref name="rounds"/> combat rounds: until
        /// then they can use no skill or spell. A daze already running longer is kept.
        /// </summary>
        public static void Daze(Character target, SkillAttempt attempt, int rounds)
        {
            if (target == null || rounds <= 0) return;
            target.Cooldowns.BeginGlobal(rounds * attempt.RoundSeconds, attempt.Now);
        }
    }
}
