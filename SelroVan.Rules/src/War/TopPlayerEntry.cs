namespace SelroVan.Rules.War
{
    /// <summary>One line of the war points leaderboard.</summary>
    public struct TopPlayerEntry
    {
        /// <summary>Place on the board, from 1; given by <see cref="WarReports.Rank"/>.</summary>
        public int Rank;

        public string Name;

        public string Race;

        public Kingdom Kingdom;

        public int Level;

        public int WarPoints;
    }
}
