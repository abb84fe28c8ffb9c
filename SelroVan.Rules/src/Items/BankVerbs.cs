/*
 * Moves coins and items between a character and its bank record, and lists what the bank holds.
 * Each public verb returns the lines to show the actor. Deposit and Withdraw work the same way: a
 * null actor or bank gives an empty list, and Banking.AtABank must agree. The argument is then
 * split into words. A leading whole number sends it down the coin path, and anything else is
 * matched against carried or stored items. The private helpers add their messages to the list the
 * verb created and return that same list.
 */
using System;
using System.Collections.Generic;

namespace SelroVan.Rules.Items
{
    /// <summary>
    /// deposit &lt;amount|item&gt; / withdraw &lt;amount|item&gt; / balance,
    /// each only where the character stands at a bank.
    /// </summary>
    public static class BankVerbs
    {
        /// <summary>
        /// Any of these, in any letter case, names silver as the unit of a coin amount. A null or
        /// empty unit matches none of them.
        /// </summary>
        private static readonly string[] SilverWords = new[] { "coins", "coin", "silver" };
        private const string GoldWord = "gold";

        public const string DepositWhat = "Deposit what?";
        public const string WithdrawWhat = "Withdraw what item from storage?";
        public const string CannotDoThat = "Sorry, you can't do that.";
        public const string NotThatMuchSilver = "You don't have that much silver.";
        public const string NotThatMuchGold = "You don't have that much gold.";
        public const string DepositedSilver = "You deposit some silver.";
        public const string DepositedGold = "You deposit some gold.";
        public const string Exchanged = "Some silver has been exchanged into gold.";
        public const string WithdrewSilver = "You withdraw some silver.";
        public const string WithdrewGold = "You withdraw some gold.";
        public const string NotCarrying = "You don't have that item.";
        public const string NotInBox = "You don't see that item in your storage box.";
        public const string Deposited = "You deposit it in your storage box.";
        public const string Withdrew = "You get it from storage.";

        public static List<string> Deposit(Character actor, Bank bank, string argument)
        {
            // Every outcome is added to this list. A null actor or bank returns it empty, with
            // nothing said.
            var said = new List<string>();
            if (actor == null || bank == null)
            {
                return said;
            }
            if (!Banking.AtABank(actor))
            {
                said.Add("You cannot do that here.");
                return said;
            }

            // Only the first two words matter on the coin path, so 'deposit 10 gold extra'
            // deposits 10 gold and ignores the rest.
            string[] words = Words(argument);
            if (words.Length == 0)
            {
                said.Add(DepositWhat);
                return said;
            }
            // A number with no unit, such as 'deposit 5', reaches DepositCoin with an empty unit
            // and is refused with CannotDoThat. A non-number, even 'coins', is treated as an item
            // name, and the whole trimmed argument is matched.
            if (int.TryParse(words[0], out int amount))
            {
                return DepositCoin(actor, bank, amount, words.Length > 1 ? words[1] : "", said);
            }
            return DepositItem(actor, bank, argument.Trim(), said);
        }

        static List<string> DepositCoin(Character actor, Bank bank, int amount, string unit, List<string> said)
        {
            // Zero and negative amounts parse as numbers but are refused here, as is any unit that
            // is neither a silver word nor gold.
            if (amount <= 0 || !IsCoin(unit))
            {
                said.Add(CannotDoThat);
                return said;
            }

            if (IsSilver(unit))
            {
                if (actor.Silver < amount)
                {
                    said.Add(NotThatMuchSilver);
                    return said;
                }
                actor.Silver -= amount;
                bank.Silver += amount;
                said.Add(DepositedSilver);
                // Once the bank's silver reaches SilverPerGold, every whole multiple of it becomes
                // gold and only the remainder stays as silver. The whole balance is converted, not
                // just this deposit: with bank silver at 2.5 times the rate, 2 gold are added and
                // half the rate remains.
                if (bank.Silver / Money.SilverPerGold >= 1)
                {
                    bank.Gold += bank.Silver / Money.SilverPerGold;
                    bank.Silver %= Money.SilverPerGold;
                    said.Add(Exchanged);
                }
                return said;
            }

            // The unit can only be gold here, since IsCoin passed and IsSilver failed. Gold is
            // added as it is, with no exchange.
            if (actor.Gold < amount)
            {
                said.Add(NotThatMuchGold);
                return said;
            }
            actor.Gold -= amount;
            bank.Gold += amount;
            said.Add(DepositedGold);
            return said;
        }

        static List<string> DepositItem(Character actor, Bank bank, string argument, List<string> said)
        {
            // The box holds at most 50 items. This is checked before the item is looked up, so a
            // full box refuses even a name the actor isn't carrying.
            if (bank.Storage.Count >= 50)
            {
                said.Add("Sorry, you can't fit anymore into your box.");
                return said;
            }

            Item item = FindCarried(actor, argument);
            if (item == null)
            {
                said.Add(NotCarrying);
                return said;
            }
            // A non-null string from Banking.RefusalToStore is both the refusal and the message
            // shown.
            string refusal = Banking.RefusalToStore(item);
            if (refusal != null)
            {
                said.Add(refusal);
                return said;
            }

            // The item was found in the inventory, so removing it there before adding it to
            // storage leaves it in storage and no longer carried.
            actor.Inventory.Remove(item);
            bank.Storage.Add(item);
            said.Add(Deposited);
            return said;
        }

        /// <summary>do_withdraw.</summary>
        public static List<string> Withdraw(Character actor, Bank bank, string argument)
        {
            var said = new List<string>();
            if (actor == null || bank == null)
            {
                return said;
            }
            if (!Banking.AtABank(actor))
            {
                said.Add("You cannot do that here.");
                return said;
            }

            // Parsing mirrors Deposit: a leading number takes the coin path with the second word
            // as its unit, and anything else is an item name.
            string[] words = Words(argument);
            if (words.Length == 0)
            {
                said.Add(WithdrawWhat);
                return said;
            }
            if (int.TryParse(words[0], out int amount))
            {
                return WithdrawCoin(actor, bank, amount, words.Length > 1 ? words[1] : "", said);
            }
            return WithdrawItem(actor, bank, argument.Trim(), said);
        }

        static List<string> WithdrawCoin(Character actor, Bank bank, int amount, string unit, List<string> said)
        {
            if (amount <= 0 || !IsCoin(unit))
            {
                said.Add(CannotDoThat);
                return said;
            }

            if (IsSilver(unit))
            {
                // Silver is drawn only from the bank's silver field, and gold is never broken back
                // into silver here. Right after a silver deposit, the silver available is
                // therefore below SilverPerGold.
                if (bank.Silver < amount)
                {
                    said.Add(NotThatMuchSilver);
                    return said;
                }
                bank.Silver -= amount;
                actor.Silver += amount;
                said.Add(WithdrewSilver);
                return said;
            }

            if (bank.Gold < amount)
            {
                said.Add(NotThatMuchGold);
                return said;
            }
            bank.Gold -= amount;
            actor.Gold += amount;
            said.Add(WithdrewGold);
            return said;
        }

        static List<string> WithdrawItem(Character actor, Bank bank, string argument, List<string> said)
        {
            // The first stored item that matches the name is taken, searching in storage order.
            Item item = FindStored(bank, argument);
            if (item == null)
            {
                said.Add(NotInBox);
                return said;
            }

            bank.Storage.Remove(item);
            actor.Inventory.Add(item);
            said.Add(Withdrew);
            return said;
        }

        /// <summary>do_balance.</summary>
        public static List<string> Balance(Character actor, Bank bank)
        {
            // Lists gold and silver first. Then each stored item follows in storage order, as
            // ItemListing.Describe renders it for the actor, or 'Nothing.' appears when the box is
            // empty.
            var said = new List<string>();
            if (actor == null || bank == null)
            {
                return said;
            }
            if (!Banking.AtABank(actor))
            {
                said.Add("You can't get a balance here.");
                return said;
            }

            said.Add("In Storage:");
            said.Add($"Money: {bank.Gold} gold, {bank.Silver} silver");
            said.Add("Equipment:");
            if (bank.Storage.Count == 0)
            {
                said.Add("Nothing.");
                return said;
            }
            foreach (Item item in bank.Storage)
            {
                said.Add(ItemListing.Describe(actor, item));
            }
            return said;
        }

        static string[] Words(string argument)
        {
            // Splits on spaces only and drops empty entries, so a run of spaces yields no empty
            // word. Null or whitespace gives an empty array, which each verb answers with its
            // 'what?' prompt.
            return string.IsNullOrWhiteSpace(argument)
                ? Array.Empty<string>()
                : argument.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        static bool IsCoin(string unit) => IsSilver(unit) || IsGold(unit);

        static bool IsSilver(string unit)
        {
            foreach (string word in SilverWords)
            {
                if (string.Equals(unit, word, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        static bool IsGold(string unit) => string.Equals(unit, GoldWord, StringComparison.OrdinalIgnoreCase);

        static Item FindCarried(Character actor, string argument)
        {
            foreach (Item item in actor.Inventory)
            {
                // Worn items are skipped, so only loose inventory can be deposited. The first
                // match in inventory order wins.
                if (!item.IsWorn && ItemVerbs.Matches(item, argument))
                {
                    return item;
                }
            }
            return null;
        }

        static Item FindStored(Bank bank, string argument)
        {
            foreach (Item item in bank.Storage)
            {
                if (ItemVerbs.Matches(item, argument))
                {
                    return item;
                }
            }
            return null;
        }
    }
}
