namespace SelroVan.Rules
{
    /// <summary>
    /// A skill or spell being wound up: what is cast, at whom, since when and for how long, and
    /// where the caster stood when it began, so that moving away can break it.
    /// </summary>
    public sealed class SkillCast
    {
        /// <summary>The skill's name.</summary>
        public string Skill;

        /// <summary>What was typed after the skill's name.</summary>
        public string Argument;

        /// <summary>Who it is aimed at; null for none yet.</summary>
        public Character Target;

        /// <summary>The item it is aimed at; null for none.</summary>
        public Items.Item TargetItem;

        /// <summary>When the wind-up began, in seconds of game time.</summary>
        public float StartedAt;

        /// <summary>How long the wind-up lasts, in seconds.</summary>
        public float Duration;

        /// <summary>Where the caster stood when it began.</summary>
        public float StartX;

        public float StartY;

        /// <summary>When the wind-up is done.</summary>
        public float EndsAt => StartedAt + Duration;

        /// <summary>Whether the wind-up has run its course by <paramref name="now"/>.</summary>
        public bool IsDone(float now) => now >= EndsAt;
    }
}
