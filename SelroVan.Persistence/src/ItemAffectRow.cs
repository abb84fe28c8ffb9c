namespace SelroVan.Persistence;

/// <summary>
/// A location -> modifier pair describing an item affect.
/// </summary>
public class ItemAffectRow
{
    /// <summary>
    /// Both values are stored as given; no range is checked.
    /// </summary>
    public int Location {
        get;
        set;
    }

    public int Modifier {
        get;
        set;
    }
}
