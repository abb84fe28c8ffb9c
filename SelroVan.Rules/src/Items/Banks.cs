using System;
using System.Collections.Generic;

namespace SelroVan.Rules.Items
{
    /// <summary>
    /// The banks in memory, one per account. The server restores an account's bank from the
    /// store when one of its characters logs in, and writes <see cref="All"/> back on save.
    /// </summary>
    public static class Banks
    {
        private static readonly Dictionary<string, Bank> byAccount =
            new Dictionary<string, Bank>(StringComparer.Ordinal);

        /// <summary>
        /// The bank of the character's account, opened empty the first time it is wanted. A
        /// character without an account (a mobile) has no bank, and gets null.
        /// </summary>
        public static Bank For(Character character)
        {
            if (character == null || string.IsNullOrWhiteSpace(character.Account))
            {
                return null;
            }
            if (!byAccount.TryGetValue(character.Account, out Bank bank))
            {
                bank = new Bank();
                byAccount[character.Account] = bank;
            }
            return bank;
        }

        /// <summary>Whether the account's bank is already in memory.</summary>
        public static bool Known(string account)
        {
            return account != null && byAccount.ContainsKey(account);
        }

        /// <summary>Puts a loaded bank in place for the account, replacing any held.</summary>
        public static void Restore(string account, Bank bank)
        {
            if (string.IsNullOrWhiteSpace(account) || bank == null)
            {
                return;
            }
            byAccount[account] = bank;
        }

        /// <summary>Every bank in memory, by account.</summary>
        public static IEnumerable<KeyValuePair<string, Bank>> All
        {
            get { return byAccount; }
        }

        /// <summary>Forgets every bank, as when the server stops.</summary>
        public static void Clear()
        {
            byAccount.Clear();
        }
    }
}
