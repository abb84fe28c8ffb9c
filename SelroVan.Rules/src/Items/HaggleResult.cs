namespace SelroVan.Rules.Items
{
    /// <summary>
    /// The outcome of a haggle: the price that now stands and, on success, the line saying so.
    /// </summary>
    public class HaggleResult
    {
        public bool Succeeded;
        public long Price;

        /// <summary>Null when there is nothing to tell.</summary>
        public string Said;
    }
}
