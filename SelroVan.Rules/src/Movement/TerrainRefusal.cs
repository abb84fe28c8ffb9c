/*
 * Codes why terrain blocks movement, with None meaning no refusal.
 */
namespace SelroVan.Rules.Movement;

public enum TerrainRefusal
{
    None = 0,

    CannotFly = 1,
    MountCannotFly = 2,
    MountCannotSwim = 3,
    NeedABoat = 4,
}
