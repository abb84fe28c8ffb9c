using System;

namespace SelroVan.Rules.Flags
{
    /// <summary>
    /// A player's settings and marks, one flag letter each (A is bit 0; X, deny, is 8388608), in
    /// the letters of <c>PlrFlagTable</c>'s rows; the flags that table does not list take the
    /// letters it leaves free. Saved with the character as an int.
    /// </summary>
    [Flags]
    public enum PlrFlags
    {
        None = 0,
        AutoAssist = 1 << 2,     // C
        AutoExit = 1 << 3,       // D
        AutoLoot = 1 << 4,       // E
        AutoSac = 1 << 5,        // F
        AutoGold = 1 << 6,       // G
        AutoSplit = 1 << 7,      // H
        /// <summary>Hides parry and dodge messages.</summary>
        NoSpam = 1 << 8,         // I
        /// <summary>Shows coarse language unmasked.</summary>
        ShowProfanity = 1 << 9,  // J
        /// <summary>Burning in the sun (set and cleared by <c>Sunweak</c>).</summary>
        SunWeak = 1 << 10,       // K
        /// <summary>Refuses clan invitations.</summary>
        NoClan = 1 << 11,        // L
        ClanLeader = 1 << 12,    // M
        /// <summary>Sees everything, in the dark and the invisible.</summary>
        HolyLight = 1 << 13,     // N
        /// <summary>Warned for striking someone of her own kingdom; killing one now brands her a killer.</summary>
        TmpKiller = 1 << 14,     // O
        /// <summary>Others may loot this player's corpse.</summary>
        CanLoot = 1 << 15,       // P
        NoSummon = 1 << 16,      // Q
        /// <summary>Accepts no followers.</summary>
        NoFollow = 1 << 17,      // R
        Colour = 1 << 19,        // T
        /// <summary>May log in past a site ban.</summary>
        Permit = 1 << 20,        // U
        /// <summary>Every command typed is logged.</summary>
        Log = 1 << 22,           // W
        /// <summary>Refused at login.</summary>
        Deny = 1 << 23,          // X
        /// <summary>No command runs.</summary>
        Freeze = 1 << 24,        // Y
        Thief = 1 << 25,         // Z
        Killer = 1 << 26,        // aa
    }
}
