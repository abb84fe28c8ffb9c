using System;
using System.Collections.Generic;
using System.Text;
using SelroVan.Rules.Social;

namespace SelroVan.Rules.Commands;

/// <summary>
/// <c>commands</c>, <c>socials</c> (stock <c>do_commands</c> / <c>do_socials</c>). Both are
/// fillers: names accumulate into a row, six to a line, whatever ends the list is flushed.
/// </summary>
public static class ListingVerbs
{
    public const int PerLine = 6;

    /// <summary>
    /// Level-capped command names, six to a line, issuable-only. The caller supplies
    /// <paramref name="implemented"/> - commands that do not exist here must not be listed.
    /// </summary>
    public static List<string> Commands(Character actor, System.Func<string, bool> implemented)
    {
        var names = new List<string>();
        if (actor == null)
            return names;

        // Whichever is higher of level and trust decides, so a low-level character with high trust
        // sees commands up to its trust.
        var trust = Math.Max(actor.Level, actor.Trust);
        foreach (var command in CommandTable.All)
        {
            // levels above 70 are the implementor-only bands and are never listed
            if (command.MinimumLevel > Character.MortalMaxLevel || command.MinimumLevel > trust)
                continue;
            // A null filter lists every command that passes the level checks.
            if (implemented != null && !implemented(command.Name))
                continue;
            names.Add(command.Name);
        }
        return Columns(names);
    }

    /// <summary>All socials, six to a line, in the verb's own index order - stock's order.</summary>
    public static List<string> Socials()
    {
        var names = new List<string>();
        foreach (var social in SocialTable.All)
            names.Add(social.Name);
        return Columns(names);
    }

    /// <summary>
    /// The shared "count to six, flush a partial row" tail. Finishing exactly on six leaves
    /// nothing to flush.
    /// </summary>
    public static List<string> Columns(IReadOnlyList<string> names)
    {
        var lines = new List<string>();
        var row = new StringBuilder();
        var shown = 0;
        foreach (var name in names)
        {
            // Each name is padded to 12 characters; a longer name is not cut, so it pushes its row
            // wider.
            row.Append($"{name,-12}");
            // Seven names give one full row and a one-name remainder; twelve give exactly two rows
            // and nothing left to flush.
            if (++shown % PerLine == 0)
            {
                lines.Add(row.ToString());
                row.Clear();
            }
        }
        if (row.Length > 0)
            lines.Add(row.ToString());
        return lines;
    }
}
