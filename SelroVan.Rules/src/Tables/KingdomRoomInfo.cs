namespace SelroVan.Rules.Tables;

/// <summary>
/// A kingdom's recall room, where its members return to, and its death room, where they
/// wake after dying.
/// </summary>
public struct KingdomRoomInfo
{
    public int RecallRoom;
    public int DeathRoom;
}
