namespace SelroVan.Rules.Groups
{
    /// <summary>Why a group invitation, acceptance or departure is refused; None when it is not.</summary>
    public enum GroupError
    {
        None = 0,
        /// <summary>Nobody fit to invite goes by that name (oneself, an NPC, the dead or an enemy included).</summary>
        NoSuchPlayer = 1,
        NotLeader = 2,
        AlreadyGrouped = 3,
        AlreadyInvited = 4,
        GroupFull = 5,
        NoInvitation = 6,
        NotInAGroup = 7,
    }
}
