/*
 * Enums for posture, sex, bodily conditions, affect apply locations, armor categories and damage
 * classes, with every member given an explicit number.
 */
namespace SelroVan.Rules
{
    public enum Position
    {
        Dead = 0,    // POS_DEAD
        Mortal = 1,  // POS_MORTAL
        Incap = 2,   // POS_INCAP
        Stunned = 3, // POS_STUNNED
        Sleeping = 4,// POS_SLEEPING
        Resting = 5, // POS_RESTING
        Sitting = 6, // POS_SITTING
        Fighting = 7,// POS_FIGHTING
        Standing = 8,// POS_STANDING
        Quitting = 9,// POS_QUITTING
    }

    public enum Sex
    {
        None = 0,
        Male = 1,
        Female = 2,
        /// <summary>
        /// SetVerb's TryParseSex never yields Either, so set char can pick only None, Male or
        /// Female.
        /// </summary>
        Either = 3,
    }

    /// <summary>
    /// SetVerb indexes Character.Conditions by these numbers, so changing them would change which
    /// slot each condition field writes.
    /// </summary>
    public enum Condition
    {
        Drunk = 0,
        Full = 1,
        Thirst = 2,
        Hunger = 3,
    }

    public enum ApplyLocation
    {
        None = 0,
        Strength = 1,
        Dexterity = 2,
        Intelligence = 3,
        Wisdom = 4,
        Constitution = 5,
        Sex = 6,
        Class = 7,
        Level = 8,
        Age = 9,
        Height = 10,
        Weight = 11,
        Mana = 12,
        Hit = 13,
        Move = 14,
        Gold = 15,
        Exp = 16,
        Ac = 17,
        HitRoll = 18,
        DamRoll = 19,
        Saves = 20,
        /// <summary>
        /// Shares 20 with Saves, so both names are the same value and ToString may return either
        /// one.
        /// </summary>
        SavingParalysis = 20,
        SavingRod = 21,
        SavingPetrify = 22,
        SavingBreath = 23,
        SavingSpell = 24,
        SpellAffect = 25,
    }

    public enum ArmorCategory
    {
        Pierce = 0,
        Bash = 1,
        Slash = 2,
        Exotic = 3,
    }

    public enum DamageClass
    {
        None = 0,
        Bash = 1,
        Pierce = 2,
        Slash = 3,
        Fire = 4,
        Cold = 5,
        Lightning = 6,
        Acid = 7,
        Poison = 8,
        Negative = 9,
        Holy = 10,
        Energy = 11,
        Mental = 12,
        Disease = 13,
        Drowning = 14,
        Light = 15,
        Other = 16,
        Harm = 17,
        Charm = 18,
        Sound = 19,
        Charge = 20,
    }
}
