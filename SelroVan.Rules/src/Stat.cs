namespace SelroVan.Rules
{
    /// <summary>
    /// The five attributes, numbered 0 to 4: arrays of stats are indexed by these values.
    /// </summary>
    public enum Stat
    {
        Strength = 0,
        Intelligence = 1,
        Wisdom = 2,
        Dexterity = 3,
        Constitution = 4,
    }
}
