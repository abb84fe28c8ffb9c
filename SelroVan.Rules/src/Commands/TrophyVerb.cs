/*
 * Builds the trophy listing for a player: a header, kill entries two per line, then a total or a
 * nothing-killed line. NPCs and null actors get an empty list.
 */
using SelroVan.Rules.War;
using System.Collections.Generic;
using System.Text;

namespace SelroVan.Rules.Commands;

public static class TrophyVerb
{
    public const string Header = "{mYour trophy consists of..{x";

    public const string Nothing = "{mYou have killed nothing.{x";

    public static List<string> Trophy(Character? actor)
    {
        List<string> lines = new();

        if (actor == null || actor.IsNpc)
        {
            return lines;
        }

        lines.Add(Header);

        int total = 0;
        var columns = new StringBuilder();
        int placed = 0;

        foreach (TrophyEntry entry in actor.Trophy.Entries)
        {
            // The first entry with no name or zero kills ends the listing, so any later entries
            // are never shown.
            if (string.IsNullOrEmpty(entry.Name))
            {
                break;
            }

            if (entry.Kills == 0)
            {
                break;
            }

            columns.Append(string.Format("{0,-30} {1,-4}", entry.Name, entry.Kills));
            total += entry.Kills;

            // Every second entry flushes a line, and an odd entry left over is added after the
            // loop.
            if (++placed % 2 == 0)
            {
                lines.Add(columns.ToString());
                columns.Clear();
            }
        }

        if (columns.Length > 0)
        {
            lines.Add(columns.ToString());
        }

        // The closing line depends on Trophy.Count, not on the summed kills.
        lines.Add(actor.Trophy.Count == 0 ? Nothing : Total(total));
        return lines;
    }

    public static string Total(int total)
    {
        return "{m" + $"You have killed {total} creatures and/or players total." + "{x";
    }
}
