namespace SelroVan.Rules.Reports
{
    /// <summary>
    /// What a player's report is about. The number is what the client sends and the store keeps,
    /// so the values are fixed.
    /// </summary>
    public enum ReportKind
    {
        Bug = 0,
        Typo = 1,
        /// <summary>A suggestion.</summary>
        Idea = 2,
        /// <summary>What a report of a kind nobody knows is filed as.</summary>
        Note = 3,
        /// <summary>Anything said through the feedback window.</summary>
        Feedback = 4,
    }
}
