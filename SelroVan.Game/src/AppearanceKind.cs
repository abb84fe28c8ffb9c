namespace SelroVan.Game
{
    /// <summary>Which kind of appearance a row is.</summary>
    public enum AppearanceKind
    {
        /// <summary>An overlay frame.</summary>
        Overlay = 0,

        /// <summary>Worn clothes.</summary>
        Outfit = 1,
    }
}
