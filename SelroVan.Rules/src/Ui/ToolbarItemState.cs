/*
 * Toolbar item states; Unusable, zero, is the default value.
 */
namespace SelroVan.Rules.Ui;

public enum ToolbarItemState
{
    Unusable = 0,
    Ready = 1,
    NotCarried = 2,
    NotHeld = 3,
}
