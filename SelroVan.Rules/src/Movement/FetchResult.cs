/*
 * Carries a fetch outcome: permission, refusal text, traveller and destination coordinates.
 */
namespace SelroVan.Rules.Movement;

public struct FetchResult
{
    public bool Allowed;
    public string? Refusal;
    public Character? Traveller;
    public (float X, float Y) Destination;
}
