namespace SelroVan.Rules.Reports
{
    /// <summary>What filing a report came to: the record, when there is one, and what to say.</summary>
    public struct ReportResult
    {
        /// <summary>Whether a report was made; when false, <see cref="Report"/> is null.</summary>
        public bool Filed;

        /// <summary>The sentence for the one filing.</summary>
        public string Said;

        public PlayerReport Report;
    }
}
