namespace SelroVan.Rules.Tables;

/// <summary>The word for each sex.</summary>
public static class SexTable
{
    /// <summary>"none", "male", "female" or "either"; a value outside the enum reads "none".</summary>
    public static string Get(Sex sex)
    {
        switch (sex)
        {
            case Sex.Male: return "male";
            case Sex.Female: return "female";
            case Sex.Either: return "either";
            default: return "none";
        }
    }
}
