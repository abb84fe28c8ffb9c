/*
 * Compass headings and a hunt result carrying a message, heading, misled flag and remaining
 * stamina.
 */
namespace SelroVan.Rules.Movement;

public enum Heading
{
    North,
    East,
    South,
    West,
}

public struct HuntResult
{
    public bool Found;
    public string? Message;
    public Heading Heading;
    public bool Misled;
    public int StaminaAfter;
}
