/*
 * Reports a teleport outcome with refusal text, coordinates and destination room number.
 */
namespace SelroVan.Rules.Movement;

public struct TeleportResult
{
    public bool Allowed;
    public string? Refusal;
    public (float X, float Y) Destination;
    public int DestinationRoom;
}
