namespace SelroVan.Rules.Areas
{
    /// <summary>An <c>E</c> record: more to read when a keyword is looked at.</summary>
    public sealed class ExtraDescription
    {
        public string Keyword = "";
        public string Description = "";
    }
}
