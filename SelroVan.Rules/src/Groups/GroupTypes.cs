/*
 * Enums for the errors of the follow command and for how a group changed.
 */
namespace SelroVan.Rules.Groups
{
    public enum FollowError
    {
        None = 0,
        FollowWhom = 1,
        NotHere = 2,
        RatherFollowMaster = 3,
        AlreadyYourself = 4,
        WantsNoFollowers = 5,
        CannotFollowEnemy = 6,
    }

    public enum GroupChange
    {
        Nothing = 0,
        Added = 1,
        Removed = 2,
    }
}
