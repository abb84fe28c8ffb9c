/*
 * Treachery outcome: brand flag, two messages, news kingdom and cleared player flags.
 */
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.War;

public struct TreacheryResult
{
    public bool Branded;
    public string? ToKiller;
    public string? ToKingdom;
    public Kingdom NewsTo;
    public PlrFlags Cleared;
}
