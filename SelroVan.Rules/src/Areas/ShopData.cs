namespace SelroVan.Rules.Areas
{
    /// <summary>One <c>#SHOPS</c> line: who keeps the shop, what it buys, its prices and hours.</summary>
    public sealed class ShopData
    {
        /// <summary>The shopkeeper's mobile vnum.</summary>
        public int Keeper;

        /// <summary>The five item types bought; 0 in a slot buys nothing there.</summary>
        public readonly int[] BuyTypes = new int[5];

        /// <summary>Markup on what the shop sells, and what it pays, in percent.</summary>
        public int ProfitBuy;
        public int ProfitSell;

        public int OpenHour;
        public int CloseHour;
    }
}
