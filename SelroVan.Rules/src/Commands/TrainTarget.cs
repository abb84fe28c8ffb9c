namespace SelroVan.Rules.Commands;

/// <summary>
/// What a training session is spent on: a stat or a pool. The client sends the number, so these
/// values are shared with it.
/// </summary>
public enum TrainTarget
{
    None = 0,
    Strength = 1,
    Intelligence = 2,
    Wisdom = 3,
    Dexterity = 4,
    Constitution = 5,
    /// <summary>Ten more hit points.</summary>
    Health = 6,
    /// <summary>Ten more mana.</summary>
    Mana = 7,
}
