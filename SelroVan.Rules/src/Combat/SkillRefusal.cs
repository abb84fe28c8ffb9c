namespace SelroVan.Rules.Combat
{
    /// <summary>Why a skill may not be used now; None when it may.</summary>
    public enum SkillRefusal
    {
        /// <summary>Not refused.</summary>
        None = 0,
        /// <summary>The user or the target is not fit for it (no mount to charge from, no weapon...).</summary>
        BadTarget = 1,
        /// <summary>No skill or spell goes by that name.</summary>
        NoSuchSkill = 2,
        /// <summary>The user has not learned it, or not yet reached its level.</summary>
        NotLearned = 3,
        /// <summary>The user is asleep, down or otherwise unable.</summary>
        Position = 4,
        /// <summary>It, or every skill, is still cooling down.</summary>
        Cooldown = 5,
        /// <summary>It needs a target and has none.</summary>
        NoTarget = 6,
        /// <summary>The target is beyond the skill's reach.</summary>
        OutOfRange = 7,
        /// <summary>The user has too little mana.</summary>
        NotEnoughMana = 8,
        /// <summary>The user is already winding up a cast.</summary>
        Busy = 9,
    }
}
