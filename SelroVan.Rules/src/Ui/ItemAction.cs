/*
 * Actions an item menu can offer, and a menu entry pairing one with its label, enabled state,
 * optional reason and magic flag.
 */
namespace SelroVan.Rules.Ui;

public enum ItemAction
{
    None = 0,

    Fireproof = 1,
    EnchantArmour = 2,
    EnchantWeapon = 3,
    CreateWater = 4,
    Envenom = 5,

    Eat = 6,
    Drink = 7,
    Fill = 8,
    Pour = 9,
    Quaff = 10,
    Recite = 11,
    Zap = 12,
    Brandish = 13,
    Recharge = 14,

    Equip = 15,
    Drop = 16,
    Bed = 17,
}

public struct ItemMenuEntry
{
    public ItemAction Action;
    public string Label;
    public bool Enabled;

    public string? Reason;
    public bool Magic;
}
