using System.Collections.Generic;

namespace SelroVan.Rules.Items
{
    /// <summary>
    /// One account's bank: the coins and the storage box that <see cref="BankVerbs"/> moves
    /// things in and out of, shared by every character of the account.
    /// </summary>
    public class Bank
    {
        /// <summary>Gold held in the bank.</summary>
        public long Gold;

        /// <summary>Silver held in the bank; deposits fold every hundred into gold.</summary>
        public long Silver;

        /// <summary>The storage box, in deposit order.</summary>
        public readonly List<Item> Storage = new List<Item>();
    }
}
