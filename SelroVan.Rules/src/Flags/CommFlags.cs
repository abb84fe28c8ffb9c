using System;

namespace SelroVan.Rules.Flags
{
    /// <summary>
    /// What a player hears and may say on the channels, one flag letter each (A is bit 0).
    /// </summary>
    [Flags]
    public enum CommFlags
    {
        None = 0,
        /// <summary>Hears no channel at all.</summary>
        Quiet = 1 << 0,          // A
        /// <summary>Hears no tells or shouts.</summary>
        Deaf = 1 << 1,           // B
        /// <summary>Has the immortal channel turned off.</summary>
        NoWiz = 1 << 2,          // C
        /// <summary>Has the clan channel turned off.</summary>
        NoClan = 1 << 7,         // H
        /// <summary>Has shouts and yells turned off.</summary>
        ShoutsOff = 1 << 9,      // J
        /// <summary>Barred from emotes and socials.</summary>
        NoEmote = 1 << 19,       // T
        /// <summary>Barred from shouting.</summary>
        NoShout = 1 << 20,       // U
        /// <summary>Barred from tells.</summary>
        NoTell = 1 << 21,        // V
        /// <summary>Silenced: barred from every channel.</summary>
        NoChannels = 1 << 22,    // W
        /// <summary>Away from keyboard.</summary>
        Afk = 1 << 25,           // Z
        /// <summary>Has the kingdom news turned off.</summary>
        NoNews = 1 << 26,        // aa
    }
}
