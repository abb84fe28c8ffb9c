/*
 * Lists commands an NPC program line can run, with None and Unknown first, and a parsed line
 * holding the command, its word and argument.
 */
namespace SelroVan.Rules.Npc;

public enum MobCommand
{
    /// <summary>
    /// Zero, so a default MobCommandLine carries None.
    /// </summary>
    None = 0,
    Unknown = 1,

    Asound = 2,
    GlobalEcho = 3,
    ZoneEcho = 4,

    Kill = 5,
    Assist = 6,
    Junk = 7,
    Echo = 8,
    EchoAround = 9,
    EchoAt = 10,
    MobLoad = 11,
    ObjectLoad = 12,
    Purge = 13,
    Goto = 14,
    At = 15,
    Transfer = 16,
    GroupTransfer = 17,
    ObjectTransfer = 18,
    Force = 19,
    GroupForce = 20,
    VnumForce = 21,
    Cast = 22,
    Damage = 23,
    Remember = 24,
    Forget = 25,
    Delay = 26,
    Cancel = 27,
    Call = 28,
    Flee = 29,
    Remove = 30,
}

public struct MobCommandLine
{
    public MobCommand Command;

    public string Word;

    public string Argument;
}
