/*
 * Holds one shopkeeper's terms: up to five item types bought, buy and sell profit percentages, and
 * opening hours. Trades ignores ItemType.None, so None entries never count, and Repairs holds
 * whenever weapons or armour are traded.
 */
namespace SelroVan.Rules.Items
{
    public class Shop
    {
        public int Keeper;

        public const int MaxTrade = 5;

        public readonly ItemType[] BuyTypes = new ItemType[MaxTrade];
        public int ProfitBuy = 100;
        public int ProfitSell = 100;
        public int OpenHour;
        public int CloseHour = 23;

        public bool Trades(ItemType type)
        {
            if (type == ItemType.None) return false;
            foreach (ItemType wanted in BuyTypes)
                if (wanted == type) return true;

            return false;
        }

        public bool Repairs
        {
            get { return Trades(ItemType.Weapon) || Trades(ItemType.Armor); }
        }
    }
}
