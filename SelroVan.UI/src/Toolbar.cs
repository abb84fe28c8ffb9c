namespace SelroVan.UI
{
    /// <summary>
    /// The action bar along the bottom edge of the screen: what sits above it is placed from
    /// its top edge.
    /// </summary>
    public static class Toolbar
    {
        /// <summary>The bar's slot size, in canvas units.</summary>
        public const float SlotSize = 40f;

        /// <summary>The gap between the bar and the screen's bottom edge.</summary>
        public const float Margin = 8f;

        /// <summary>The height of the bar's top edge above the bottom of the screen.</summary>
        public const float TopOfBar = Margin + SlotSize;
    }
}
