/*
 * Reports a gateway outcome: permission, refusal text, destination number and timer value.
 */
namespace SelroVan.Rules.Movement;

public struct GatewayResult
{
    public bool Allowed;
    public string? Refusal;
    public int Destination;
    public int Timer;
}
