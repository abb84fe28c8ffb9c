using System;

namespace SelroVan.Rules.Flags
{
    /// <summary>
    /// A mobile's fighting manners and whom it helps, one area-file flag letter each (A is bit 0),
    /// in the order of <c>OffFlagTable</c> and the mudprog offence words.
    /// </summary>
    [Flags]
    public enum OffFlags
    {
        None = 0,
        /// <summary>Its blows land on everyone fighting it.</summary>
        AreaAttack = 1 << 0,     // A
        Backstab = 1 << 1,       // B
        Bash = 1 << 2,           // C
        Berserk = 1 << 3,        // D
        Disarm = 1 << 4,         // E
        Dodge = 1 << 5,          // F
        Fade = 1 << 6,           // G
        /// <summary>Attacks as if hasted.</summary>
        Fast = 1 << 7,           // H
        Kick = 1 << 8,           // I
        /// <summary>Kicks dirt in the eyes ("dirt_kick").</summary>
        KickDirt = 1 << 9,       // J
        Parry = 1 << 10,         // K
        Rescue = 1 << 11,        // L
        Tail = 1 << 12,          // M
        Trip = 1 << 13,          // N
        Crush = 1 << 14,         // O
        /// <summary>Joins any fight in its room.</summary>
        AssistAll = 1 << 15,     // P
        /// <summary>Helps those of its own alignment.</summary>
        AssistAlign = 1 << 16,   // Q
        /// <summary>Helps those of its own race.</summary>
        AssistRace = 1 << 17,    // R
        /// <summary>Helps players who are fighting.</summary>
        AssistPlayers = 1 << 18, // S
        /// <summary>Helps guards.</summary>
        AssistGuard = 1 << 19,   // T
        /// <summary>Helps mobiles of its own vnum.</summary>
        AssistVnum = 1 << 20,    // U
    }
}
