/*
 * Maps each kingdom to its recall and death room numbers, then turns those into world positions
 * through WorldRooms.TryCentreOf. A position is null either when the kingdom has no row or when
 * WorldRooms gives no centre for the room, and callers cannot tell which.
 */
using System.Collections.Generic;
using SelroVan.Rules.Areas;

namespace SelroVan.Rules.Tables;

public static class KingdomRooms
{
    /// <summary>
    /// recall_room and death_room per kingdom.
    /// </summary>
    private static readonly Dictionary<Kingdom, KingdomRoomInfo> rooms =
        new Dictionary<Kingdom, KingdomRoomInfo>()
        {
            { Kingdom.Undermountain, new KingdomRoomInfo { RecallRoom = 51000, DeathRoom = 51000 } },
            { Kingdom.Kael,          new KingdomRoomInfo { RecallRoom = 51016, DeathRoom = 51016 } },
            { Kingdom.Tier,          new KingdomRoomInfo { RecallRoom = 51020, DeathRoom = 51020 } },
        };

    public static bool TryGet(Kingdom kingdom, out KingdomRoomInfo info)
        => rooms.TryGetValue(kingdom, out info);

    /// <summary>Centre of the recall room, or null when unknown.</summary>
    public static (float X, float Y)? RecallPosition(Kingdom kingdom)
    {
        if (!TryGet(kingdom, out KingdomRoomInfo info))
            return null;
        // In the rows shown, each kingdom uses one room for both purposes, so RecallPosition and
        // DeathPosition return the same point. They only diverge when a row's two room numbers
        // differ.
        return WorldRooms.TryCentreOf(info.RecallRoom, out (float X, float Y) pos) ? pos : null;
    }

    /// <summary>Centre of the death room, or null when unknown.</summary>
    public static (float X, float Y)? DeathPosition(Kingdom kingdom)
    {
        if (!TryGet(kingdom, out KingdomRoomInfo info))
            return null;
        return WorldRooms.TryCentreOf(info.DeathRoom, out (float X, float Y) pos) ? pos : null;
    }
}
