namespace SelroVan.Persistence
{
    /// <summary>One item in an account's bank.</summary>
    public class BankItemRow
    {
        /// <summary>Position in the bank, from zero.</summary>
        public int Slot { get; set; }
        /// <summary>Template vnum; zero or less means resolve by name.</summary>
        public int Vnum { get; set; }
        /// <summary>The item's short description.</summary>
        public string Name { get; set; }
        /// <summary>Condition, 0 to 100.</summary>
        public int Condition { get; set; }
    }
}
