/*
 * Events that can start an NPC program; None, zero, is a default MobProgAttachment's trigger.
 */
namespace SelroVan.Rules.Npc;

public enum MobTrigger
{
    None = 0,
    Act = 1,
    Bribe = 2,
    Death = 3,
    Entry = 4,
    Fight = 5,
    Give = 6,
    Greet = 7,
    GreetAll = 8,
    Kill = 9,
    HitPointCount = 10,
    Random = 11,
    Speech = 12,
    Exit = 13,
    ExitAll = 14,
    Delay = 15,
    Surrender = 16,
}
