/*
 * Plain data holder for an account's bank: gold, silver and item rows.
 */
using System.Collections.Generic;

namespace SelroVan.Persistence
{
    public class BankRecord
    {
        public string Account { get; set; }
        public long Gold { get; set; }
        public long Silver { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public List<BankItemRow> Items { get; set; } = new List<BankItemRow>();
    }
}
