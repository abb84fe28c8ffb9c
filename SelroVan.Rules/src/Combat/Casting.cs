namespace SelroVan.Rules.Combat
{
    /// <summary>
    /// A spell's wind-up as time passes: it breaks when the caster moves off the spot or is
    /// knocked out of the state casting needs, and it is done when its time has run.
    /// </summary>
    public static class Casting
    {
        /// <summary>How far the caster may drift, in world units, before the cast breaks.</summary>
        public const float MoveTolerance = 0.25f;

        /// <summary>
        /// Where <paramref name="character"/>'s wind-up stands at <paramref name="now"/>: null
        /// while it goes on (or there is none), Completed once its time is up (the cast stays
        /// for <see cref="SkillExecution.CompleteCast"/>), Moved or Interrupted when it broke
        /// (the cast is dropped). <paramref name="roundSeconds"/> is the round length the game
        /// runs at.
        /// </summary>
        public static CastEnding? Tick(Character character, float roundSeconds, float now)
        {
            if (character == null || character.Casting == null) return null;
            SkillCast cast = character.Casting;

            if (character.IsDead || !character.IsAlive || character.Position < Position.Fighting)
            {
                character.Casting = null;
                return CastEnding.Interrupted;
            }

            float dx = character.X - cast.StartX;
            float dy = character.Y - cast.StartY;
            if (dx * dx + dy * dy > MoveTolerance * MoveTolerance)
            {
                character.Casting = null;
                return CastEnding.Moved;
            }

            return cast.IsDone(now) ? CastEnding.Completed : (CastEnding?)null;
        }
    }
}
