/*
 * Converts the communal bank between its stored record and the live Bank object, in both
 * directions. ToBank resolves each stored row to an item and skips rows that resolve to nothing,
 * so a load can return fewer items than were saved. ToRecord writes one row per item that has a
 * template.
 */
using SelroVan.Rules.Items;

namespace SelroVan.Persistence
{
    /// <summary>The communal bank, between its table form and its live form.
    ///
    /// The table is two numbers and a list. Loading puts the rows back through
    /// <see cref="ItemCatalog.Create"/> when a vnum was stored, and through the
    /// catalogue's name lookup otherwise.
    /// </summary>
    public static class BankMapping
    {
        public static Bank ToBank(BankRecord record)
        {
            var bank = new Bank();
            // A null record gives an empty bank rather than an exception.
            if (record == null) { return bank; }

            bank.Gold = record.Gold;
            bank.Silver = record.Silver;

            foreach (var row in record.Items ?? new System.Collections.Generic.List<BankItemRow>())
            {
                Item item = Resolve(row);
                if (item == null) { continue; }
                // Resolve only sees the vnum or name, so the stored condition has to be put onto
                // the item afterwards.
                item.Condition = row.Condition;
                bank.Storage.Add(item);
            }
            return bank;
        }

        public static BankRecord ToRecord(string account, Bank bank)
        {
            var record = new BankRecord { Account = account };
            if (bank == null) { return record; }

            record.Gold = bank.Gold;
            record.Silver = bank.Silver;

            // The slot counts only rows actually written, so skipped items leave no gaps: storage
            // of a sword, an item without a template, then a shield gives slots 0 and 1.
            int slot = 0;
            foreach (Item item in bank.Storage)
            {
                if (item?.Template == null) { continue; }
                record.Items.Add(new BankItemRow
                {
                    Slot = slot++,
                    Vnum = item.Template.Vnum,
                    Name = item.ShortDescription ?? item.Name ?? "",
                    Condition = item.Condition,
                });
            }
            return record;
        }

        // ---------------------------------------------------------------------

        private static Item Resolve(BankItemRow row)
        {
            if (row == null) { return null; }

            // A positive vnum takes precedence. Zero or a negative value falls back to the stored
            // name, and an unknown name gives null, which ToBank skips.
            if (row.Vnum > 0)
            {
                return ItemCatalog.Create(row.Vnum);
            }

            if (!ItemCatalog.TryGetByName(row.Name, out ItemTemplate template))
            {
                return null;
            }
            return new Item(template);
        }
    }
}
