namespace SelroVan.Rules.War
{
    /// <summary>What one group member earned from a kill in the war.</summary>
    public sealed class WarAward
    {
        /// <summary>Who is credited.</summary>
        public Character Beneficiary;

        /// <summary>War points earned by this kill.</summary>
        public int WarPoints;

        /// <summary>Whether the victim was a legend.</summary>
        public bool WasLegend;

        /// <summary>How many times the beneficiary has now killed this victim.</summary>
        public int TrophyCount;
    }
}
