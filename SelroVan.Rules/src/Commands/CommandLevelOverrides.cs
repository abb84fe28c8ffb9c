namespace SelroVan.Rules.Commands;

// Commands whose level is raised above the one the command table lists for them.
public static class CommandLevelOverrides
{
    public readonly struct Override
    {
        public readonly string Name;
        public readonly int MinimumLevel;

        public Override(string name, int minimumLevel)
        {
            Name = name;
            MinimumLevel = minimumLevel;
        }
    }

    /// <summary>
    /// Names are compared ordinally and case-sensitively against CommandTable names, so each entry
    /// must match its row's spelling exactly.
    /// </summary>
    public static readonly Override[] All =
    {
        new("ban", 72),
        new("permban", 72),
        new("allow", 72),
    };

    // The level an override replaces only when it raises it; an entry at or below the command's own
    // minimum_level must not lower what the table already makes the command reachable at.
    public static int LevelOf(CommandInfo command)
    {
        // Only the first entry with a matching name is used; a later duplicate would never apply.
        foreach (var item in All)
        {
            if (string.Equals(item.Name, command.Name, System.StringComparison.Ordinal))
            {
                // The higher level wins; for example, ban listed at 71 with an override of 72
                // becomes 72, and an override of 60 would leave it at 71.
                return item.MinimumLevel > command.MinimumLevel ? item.MinimumLevel : command.MinimumLevel;
            }
        }

        return command.MinimumLevel;
    }

    // The command itself with any raised level applied; one at or below its own table level, or
    // with no override at all, is returned unchanged.
    public static CommandInfo Effective(CommandInfo command)
    {
        int level = LevelOf(command);
        // A new CommandInfo is built only when the level actually changes; otherwise the table row
        // is returned as it stands.
        return level != command.MinimumLevel ? new CommandInfo(command.Name, command.MinimumPosition, level) : command;
    }
}
