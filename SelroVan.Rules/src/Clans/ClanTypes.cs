/*
 * Enums and a record that clan code uses for the outcome and error of a clan command, and for one
 * clan's names, independence and side.
 */
namespace SelroVan.Rules.Clans
{
    public enum ClanChange
    {
        Nothing = 0,
        Joined = 1,
        Removed = 2,
    }

    public enum ClanError
    {
        None = 0,
        NotALeader = 1,
        RecruitWhom = 2,
        NoSuchPlayer = 3,
        NotAPlayer = 4,
        TheEnemy = 5,
        TooLowLevel = 6,
        TheySaidNo = 7,
        AlreadyInAnotherClan = 8,
        NoSuchClan = 9,
        NotInAClan = 10,
    }

    public struct ClanInfo
    {
        public string Name;
        public string WhoName;
        public bool Independent;
        public Kingdom Side;
    }
}
