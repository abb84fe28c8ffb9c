namespace SelroVan.Rules.Movement;

using Tables;

/// <summary>
/// Whether a character may enter a sector: sectors that need flight or a boat refuse those without.
/// </summary>
public static class Terrain
{
    /// <summary>
    /// A sector that needs flight, for someone who can't fly and isn't staff.
    /// </summary>
    public const string CannotFly = "You can't fly.";

    /// <summary>A sector that needs flight, for a rider whose mount can't fly.</summary>
    public const string MountCannotFly = "Your mount can't fly.";

    /// <summary>A sector that needs a boat, for any rider.</summary>
    public const string MountCannotSwim = "You can't take your mount there.";

    /// <summary>A sector that needs a boat, for someone with no boat who can't fly and isn't staff.</summary>
    public const string NeedABoat = "You need a boat to go there.";

    /// <summary>
    /// Why a character with <paramref name="access"/> may not enter <paramref name="sector"/>, or
    /// <see cref="TerrainRefusal.None"/> if he may. A mounted character goes by his mount.
    /// </summary>
    public static TerrainRefusal Check(SectorType sector, TerrainAccess access)
    {
        // Flight is checked before boats, so a sector needing both gives the flight refusal.
        if (SectorTable.RequiresFlight(sector))
        {
            // A mounted character goes by his mount alone; his own flying or staff standing is
            // ignored.
            if (access.Mounted) return access.MountCanFly ? TerrainRefusal.None : TerrainRefusal.MountCannotFly;
            return access.CanFly || access.IsStaff ? TerrainRefusal.None : TerrainRefusal.CannotFly;
        }

        if (SectorTable.RequiresBoat(sector))
        {
            // Any rider is refused water, even one whose mount flies.
            if (access.Mounted) return TerrainRefusal.MountCannotSwim;
            // Flying is enough to cross water without a boat.
            return access.CanFly || access.HasBoat || access.IsStaff ? TerrainRefusal.None : TerrainRefusal.NeedABoat;
        }

        return TerrainRefusal.None;
    }

    /// <summary>Whether the character may enter the sector.</summary>
    public static bool CanEnter(SectorType sector, TerrainAccess access) => Check(sector, access) == TerrainRefusal.None;

    /// <summary>
    /// What to tell the character for a refusal; empty for none.
    /// </summary>
    public static string Say(TerrainRefusal refusal) => refusal switch
    {
        TerrainRefusal.CannotFly => CannotFly,
        TerrainRefusal.MountCannotFly => MountCannotFly,
        TerrainRefusal.MountCannotSwim => MountCannotSwim,
        TerrainRefusal.NeedABoat => NeedABoat,
        _ => "",
    };
}
