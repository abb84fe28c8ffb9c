/*
 * Describes one player flag row: a name, an optional PlrFlags value, and whether an admin may set
 * it directly.
 */
namespace SelroVan.Rules.Tables;

using SelroVan.Rules.Flags;

public struct PlrFlagInfo
{
    public string name;

    public PlrFlags? flag;

    public bool adminDirectSettable;

    public PlrFlagInfo(string name, PlrFlags? flag, bool adminDirectSettable)
    {
        this.name = name;
        this.flag = flag;
        this.adminDirectSettable = adminDirectSettable;
    }
}
