/*
 * Names who hears an act message and its floating-number style.
 */
namespace SelroVan.Rules.Messaging;

public enum ActAudience
{
    Actor,
    Victim,
    Room,
    RoomExceptVictim,
}

public enum FloatKind
{
    None,
    Damage,
    Heal,
}
