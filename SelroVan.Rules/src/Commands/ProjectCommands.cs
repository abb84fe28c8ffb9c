namespace SelroVan.Rules.Commands;

/// <summary>
/// The verbs this project adds beside the command table. The interpreter searches them only when
/// no table row matched, so a table row always wins a shared abbreviation.
/// </summary>
public static class ProjectCommands
{
    /// <summary>
    /// Every project verb, in match order. Reading the filed reports is for staff, and wiping
    /// the war ledger only for the implementor; putting one's windows back and reading skill
    /// ranges are for everybody.
    /// </summary>
    public static readonly CommandInfo[] All =
    {
        new CommandInfo("reports", Position.Dead, 71),
        new CommandInfo("resetui", Position.Dead, 0),
        new CommandInfo("skillrange", Position.Dead, 0),
        new CommandInfo("warwipe", Position.Dead, 75),
    };

    /// <summary>
    /// The first verb visible at <paramref name="trust"/> whose name the typed word could be the
    /// start of, or <see cref="Interpreter.ProjectCommandIndex"/> (-1) if none is.
    /// </summary>
    public static int Find(string typed, int trust)
    {
        if (string.IsNullOrEmpty(typed)) return Interpreter.ProjectCommandIndex;

        for (int i = 0; i < All.Length; i++)
        {
            // As in the table, a verb above the trust is skipped, not refused.
            if (All[i].MinimumLevel > trust) continue;
            if (CommandParsing.IsPrefixOf(typed, All[i].Name)) return i;
        }

        return Interpreter.ProjectCommandIndex;
    }
}
