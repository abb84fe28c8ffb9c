namespace SelroVan.Rules
{
    /// <summary>
    /// How big a body is, smallest first, numbered as the area file's size words are listed
    /// (tiny, small, medium, large, huge, giant), so sizes compare by value.
    /// </summary>
    public enum Size
    {
        Tiny = 0,
        Small = 1,
        Medium = 2,
        Large = 3,
        Huge = 4,
        Giant = 5,
    }
}
