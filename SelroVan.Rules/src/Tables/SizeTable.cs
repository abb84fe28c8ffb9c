namespace SelroVan.Rules.Tables;

/// <summary>The word for each body size.</summary>
public static class SizeTable
{
    /// <summary>The size's own name in lower case, e.g. "medium".</summary>
    public static string Get(Size size)
    {
        return FlagNames.Word(size.ToString());
    }
}
