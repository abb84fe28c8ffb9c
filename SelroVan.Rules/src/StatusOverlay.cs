using System.Collections.Generic;

namespace SelroVan.Rules;

/// <summary>
/// The <b>status-flag overlays</b> — sprites painted onto a character's own tile
/// while a matching flag is set. This module is the <i>pure</i> decision: which
/// flags map to which overlay, read off a character's affect flags.
/// </summary>
/// <remarks>
/// Only <b>Web</b> has a sprite today; every other flag shows nothing until its
/// overlay exists.
/// </remarks>
public static class StatusOverlay
{
    /// <summary>
    /// The flags this module's overlays draw — web only, so far.
    /// </summary>
    public const SelroVan.Rules.Flags.AffFlags Drawn = SelroVan.Rules.Flags.AffFlags.Web;

    /// <summary>
    /// The sprite name (no extension) for one flag, or <c>null</c> where the
    /// flag has no overlay yet.
    /// </summary>
    public static string? SpriteFor(SelroVan.Rules.Flags.AffFlags flag)
    {
        // Only an exact single-flag match gives a sprite; a combined value gets null.
        if (flag == SelroVan.Rules.Flags.AffFlags.Web) return "web";
        return null;
    }

    /// <summary>
    /// The flags with an overlay that are set — exactly the set a player tile stacks.
    /// </summary>
    public static IEnumerable<SelroVan.Rules.Flags.AffFlags> ActiveIn(SelroVan.Rules.Flags.AffFlags affects)
    {
        // Yields one entry per drawn flag that is set, so a set with no Web yields nothing.
        if ((affects & SelroVan.Rules.Flags.AffFlags.Web) != 0) yield return SelroVan.Rules.Flags.AffFlags.Web;
    }
}
