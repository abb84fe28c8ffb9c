/*
 * Reports a recall outcome with message, destination, remaining stamina and spending character.
 */
namespace SelroVan.Rules.Movement;

public struct RecallResult
{
    public bool Allowed;
    public string? Message;
    public (float X, float Y) Destination;
    public int StaminaAfter;
    public Character? Spender;
}
