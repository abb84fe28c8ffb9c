using System;

namespace SelroVan.Persistence
{
    // The rows of the smaller stores. sqlite-net fills them by column alias, so each is a class
    // of public properties with a parameterless constructor.

    /// <summary>One account.</summary>
    public class AccountRecord
    {
        /// <summary>Account name, the key.</summary>
        public string Name { get; set; }
        /// <summary>PasswordHasher's string for the password.</summary>
        public string PasswordHash { get; set; }
        /// <summary>When the account was first saved.</summary>
        public DateTime Created { get; set; }
        /// <summary>When it last signed in.</summary>
        public DateTime LastLogin { get; set; }
        /// <summary>A banned account cannot sign in.</summary>
        public bool Banned { get; set; }
    }

    /// <summary>One kingdom's tally of the war.</summary>
    public class WarscoreRecord
    {
        /// <summary>The kingdom as its number, the key.</summary>
        public int Kingdom { get; set; }
        /// <summary>Enemies killed.</summary>
        public int Killed { get; set; }
        /// <summary>Own people lost.</summary>
        public int Lost { get; set; }
        /// <summary>Enemy legends killed.</summary>
        public int LegendsKilled { get; set; }
        /// <summary>Own legends lost.</summary>
        public int LegendsLost { get; set; }
        /// <summary>Raids made.</summary>
        public int Raids { get; set; }
        /// <summary>Raids suffered.</summary>
        public int BeenRaided { get; set; }
    }

    /// <summary>Where an account put one window.</summary>
    public class WindowRecord
    {
        /// <summary>The account.</summary>
        public string Account { get; set; }
        /// <summary>The window's name.</summary>
        public string Window { get; set; }
        /// <summary>Normalised 0..1 horizontal position.</summary>
        public float X { get; set; }
        /// <summary>Normalised 0..1 vertical position.</summary>
        public float Y { get; set; }
    }

    /// <summary>One ban; kind and subject together are the key.</summary>
    public class BanRecord
    {
        /// <summary>What is banned, as its number.</summary>
        public int Kind { get; set; }
        /// <summary>The account name or address mask.</summary>
        public string Subject { get; set; }
        /// <summary>Why.</summary>
        public string Reason { get; set; }
        /// <summary>Who set it.</summary>
        public string SetBy { get; set; }
        /// <summary>Trust of whoever set it.</summary>
        public int Authority { get; set; }
        /// <summary>When it was set, as text.</summary>
        public string SetAt { get; set; }
        /// <summary>When it ends, as text; null for a permanent ban.</summary>
        public string ExpiresAt { get; set; }
    }

    /// <summary>One filed report.</summary>
    public class ReportRecord
    {
        /// <summary>The stored identifier, assigned on insert.</summary>
        public long Id { get; set; }
        /// <summary>The kind of report as its number.</summary>
        public int Kind { get; set; }
        /// <summary>The filing character.</summary>
        public string CharName { get; set; }
        /// <summary>The filing account.</summary>
        public string Account { get; set; }
        /// <summary>The character's level.</summary>
        public int Level { get; set; }
        /// <summary>The character's class.</summary>
        public string ClassName { get; set; }
        /// <summary>The character's race.</summary>
        public string RaceName { get; set; }
        /// <summary>The character's kingdom as its number.</summary>
        public int Kingdom { get; set; }
        /// <summary>Where it was filed, x.</summary>
        public float X { get; set; }
        /// <summary>Where it was filed, y.</summary>
        public float Y { get; set; }
        /// <summary>The build that filed it.</summary>
        public string Build { get; set; }
        /// <summary>What the player wrote.</summary>
        public string Body { get; set; }
        /// <summary>When it was filed, as text.</summary>
        public string Filed { get; set; }
    }

    /// <summary>One line of the war points leaderboard.</summary>
    public class TopPlayerRecord
    {
        /// <summary>Character name.</summary>
        public string Name { get; set; }
        /// <summary>Race name.</summary>
        public string Race { get; set; }
        /// <summary>The kingdom as its number.</summary>
        public int Side { get; set; }
        /// <summary>Level.</summary>
        public int Level { get; set; }
        /// <summary>War points.</summary>
        public int WarPoints { get; set; }
    }
}
