namespace SelroVan.Rules.War
{
    /// <summary>One kingdom's line of the war ledger.</summary>
    public sealed class WarTally
    {
        /// <summary>Enemies this kingdom has killed.</summary>
        public int Killed;

        /// <summary>Its own people killed by enemies.</summary>
        public int Lost;

        /// <summary>Enemies of legend level and up that it has killed.</summary>
        public int LegendsKilled;

        /// <summary>Its own legends lost.</summary>
        public int LegendsLost;

        /// <summary>Raids it has made.</summary>
        public int Raids;

        /// <summary>Raids it has suffered.</summary>
        public int BeenRaided;
    }
}
