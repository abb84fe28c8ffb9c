namespace SelroVan.Rules.Groups
{
    /// <summary>Why a group member gets no share of a kill's experience; None when she gets it.</summary>
    public enum GroupShareRefusal
    {
        None = 0,
        /// <summary>Too far above the group's leader in level.</summary>
        TooHighForThisGroup = 1,
        /// <summary>Too far below the group's leader in level.</summary>
        TooLowForThisGroup = 2,
        /// <summary>The kill is worth nothing to her.</summary>
        NotEligible = 3,
    }
}
