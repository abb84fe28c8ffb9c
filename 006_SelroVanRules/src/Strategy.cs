namespace SelroVan.Rules
{
    /// <summary>
    /// How a character goes about a fight; saved with the character as an int.
    /// </summary>
    public enum Strategy
    {
        /// <summary>Meet the enemy head on: every character's strategy until it chooses another.</summary>
        Engage = 0,
    }
}
