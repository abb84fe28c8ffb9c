using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Commands;

// What the interpreter decides about one line of input.
public struct CommandResolution
{
    /// <summary>
    /// Only Matched runs; every other outcome carries a Refusal sentence, except Empty.
    /// </summary>
    public CommandOutcome Outcome;

    // Index into `CommandTable.All` of the matched row, or `-1` when no table row matched
    // (`Empty`, `Frozen`, `NotFound`, or a match on a project command).
    public int Index;

    // Set when a command matched, with any raised level from `CommandLevelOverrides.Effective`
    // already applied.
    public CommandInfo Command;

    // The unconsumed remainder of the input this resolution split, for the caller to dispatch
    // with rather than splitting a second time. Set on every outcome but `Empty`.
    public string Argument;

    // The exact sentence a refused outcome writes to the actor; null on a `Matched`, since the
    // resolved command decides its own continuation instead.
    public string Refusal;

    public bool ShouldRun => Outcome == CommandOutcome.Matched;
}

/// <summary>
/// Decides which command a line names and whether the actor may use it, without performing it.
/// </summary>
public static class Interpreter
{
    // Shown when no command matches.
    public const string NoSuchCommand = "Huh?";

    // A frozen player can use no command at all.
    public const string Frozen = "You're totally frozen!";

    // The `Index` of a resolution that matched no `CommandTable` row.
    public const int ProjectCommandIndex = -1;

    // The level a character's commands are judged at.
    public static int TrustOf(Character character)
    {
        // A null character is judged at trust 0, so it sees only level-0 commands.
        if (character is null)
        {
            return 0;
        }

        // The implementor check comes first and gives 75, the top table level, even over an
        // explicit Trust.
        if (!character.IsNpc && GameSettings.IsImplementor(character.Account))
        {
            return 75;
        }

        if (character.Trust > 0)
        {
            return character.Trust;
        }

        // NPCs at level 70 or above are capped at 69, below every row listed at 71 or higher,
        // unless they have a Trust of their own.
        if (character.IsNpc && character.Level >= 70)
        {
            return 69;
        }

        return character.Level;
    }

    // Decides what one line of input does, before anything writes. Table rows are searched first,
    // project commands after them.
    public static CommandResolution Resolve(Character actor, string input)
    {
        // Split runs before the freeze check, so a frozen player's blank line still returns Empty
        // with no refusal.
        CommandLine line = CommandParsing.Split(input);

        if (line.IsEmpty)
        {
            return new CommandResolution { Outcome = CommandOutcome.Empty, Index = ProjectCommandIndex };
        }

        // A null actor has no flags and is never frozen.
        if (actor is not null && !actor.IsNpc && (actor.PlayerFlags & PlrFlags.Freeze) != 0)
        {
            return new CommandResolution
            {
                Outcome = CommandOutcome.Frozen,
                Index = ProjectCommandIndex,
                Argument = line.Rest,
                Refusal = Frozen,
            };
        }

        // The level used here is trust, not character level, so a Trust value can open or hide
        // rows either way.
        int trust = TrustOf(actor);

        // The level filter is applied before the prefix match, so a hidden row never takes an
        // abbreviation from a visible one later in the table.
        int matched = Find(line.Word, trust);
        if (matched >= 0)
        {
            // Overrides are applied both in Find's level filter and in the returned command, so
            // the gate and the reported level agree.
            return Gate(CommandLevelOverrides.Effective(CommandTable.All[matched]), matched, line, actor);
        }

        // Project commands are checked only when no table row matched, so a table row always wins
        // a shared abbreviation.
        int project = ProjectCommands.Find(line.Word, trust);
        if (project >= 0)
        {
            return Gate(ProjectCommands.All[project], ProjectCommandIndex, line, actor);
        }

        return new CommandResolution
        {
            Outcome = CommandOutcome.NotFound,
            Index = ProjectCommandIndex,
            Argument = line.Rest,
            Refusal = NoSuchCommand,
        };
    }

    // The command a word abbreviates at the given trust, table rows first, and whether one exists
    // at all.
    public static bool TryFindCommand(string word, int trust, out CommandInfo command)
    {
        int matched = Find(word, trust);
        if (matched >= 0)
        {
            command = CommandLevelOverrides.Effective(CommandTable.All[matched]);
            return true;
        }

        int project = ProjectCommands.Find(word, trust);
        if (project >= 0)
        {
            command = ProjectCommands.All[project];
            return true;
        }

        command = default;
        return false;
    }

    // Refuses a matched command when the actor's position is too low for it.
    private static CommandResolution Gate(CommandInfo command, int index, CommandLine line, Character actor)
    {
        // A null actor counts as standing.
        Position position = actor?.Position ?? Position.Standing;

        // Position is compared through its enum order, so the ordering of Position values decides
        // which positions pass.
        if (position < command.MinimumPosition)
        {
            return new CommandResolution
            {
                Outcome = CommandOutcome.WrongPosition,
                Index = index,
                Command = command,
                Argument = line.Rest,
                Refusal = RefusalFor(position),
            };
        }

        return new CommandResolution
        {
            Outcome = CommandOutcome.Matched,
            Index = index,
            Command = command,
            Argument = line.Rest,
        };
    }

    // The first `CommandTable.All` row visible at `trust` whose name the typed word could still be
    // the start of, or `ProjectCommandIndex` (-1) if none is. A row's level is read through
    // `CommandLevelOverrides.LevelOf`.
    public static int Find(string typed, int trust)
    {
        if (string.IsNullOrEmpty(typed))
        {
            return ProjectCommandIndex;
        }

        for (int i = 0; i < CommandTable.All.Length; i++)
        {
            CommandInfo command = CommandTable.All[i];

            // A row above trust is skipped rather than refused, so an under-level player gets
            // NotFound, not a level message.
            if (CommandLevelOverrides.LevelOf(command) > trust)
            {
                continue;
            }

            if (CommandParsing.IsPrefixOf(typed, command.Name))
            {
                return i;
            }
        }

        return ProjectCommandIndex;
    }

    // The sentence for a position too low for a command; null for any other position.
    public static string RefusalFor(Position position) => position switch
    {
        Position.Dead => "Lie still; you are DEAD.",
        Position.Mortal or Position.Incap => "You are hurt far too bad for that.",
        Position.Stunned => "You are too stunned to do that.",
        Position.Sleeping => "In your dreams, or what?",
        Position.Resting => "Nah... You feel too relaxed...",
        Position.Sitting => "Better stand up first.",
        Position.Fighting => "No way!  You are still fighting!",
        _ => null,
    };
}
