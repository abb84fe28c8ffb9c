using System;
using SelroVan.Rules.Commands;

namespace SelroVan.Rules.Npc;

/// <summary>The mob-program commands: reading a command line, naming a command,
/// and the checks before a mob forces anyone.</summary>
public static class MobCommands
{
    /// <summary>True for any command the table knows.</summary>
    public static bool IsImplemented(MobCommand command)
    {
        return command != MobCommand.None && command != MobCommand.Unknown;
    }

    /// <summary>The checks before anyone is forced: not themselves, lower
    /// trust, and visible.</summary>
    public static bool MayForce(Character? forcer, Character? victim)
    {
        if (forcer == null || victim == null || ReferenceEquals(forcer, victim))
            return false;

        // Equal trust is refused, so peers cannot force one another.
        if (Interpreter.TrustOf(victim) >= Interpreter.TrustOf(forcer))
            return false;

        return Visibility.CanSee(forcer, victim);
    }

    /// <summary>Reads the first word and the rest: 'a b c' gives 'a', 'b c'.</summary>
    public static MobCommandLine Parse(string? argument)
    {
        var result = new MobCommandLine { Command = MobCommand.None, Word = "", Argument = "" };

        string text = (argument ?? "").TrimStart();
        if (text.Length == 0)
            return result;

        // Only a space splits the word; a tab stays inside the first word.
        int space = text.IndexOf(' ');
        result.Word = space < 0 ? text : text.Substring(0, space);
        result.Argument = space < 0 ? "" : text.Substring(space + 1).Trim();

        // The first name in the table that begins with the word is taken, so
        // any prefix of a command name resolves to it.
        result.Command = MobCommand.Unknown;
        // 'e' resolves to echo ahead of echoaround and echoat, which need at least 'echoa'. 'a'
        // resolves to asound, not assist or at, so moving a row changes what prefixes mean.
        foreach ((string name, MobCommand command) in Table)
        {
            if (name.StartsWith(result.Word, StringComparison.OrdinalIgnoreCase))
            {
                result.Command = command;
                break;
            }
        }

        return result;
    }

    /// <summary>The name of a command, for the lines that must cite it.</summary>
    public static string NameOf(MobCommand command)
    {
        foreach ((string name, MobCommand candidate) in Table)
        {
            if (candidate == command)
                return name;
        }

        // A command with no row, None or Unknown among them, gets an empty name.
        return "";
    }

    /// <summary>The commands, in match order: a prefix resolves to the first name
    /// here that begins with it.</summary>
    private static readonly (string Name, MobCommand Command)[] Table =
    {
        ("asound", MobCommand.Asound),
        ("gecho", MobCommand.GlobalEcho),
        ("zecho", MobCommand.ZoneEcho),
        ("kill", MobCommand.Kill),
        ("assist", MobCommand.Assist),
        ("junk", MobCommand.Junk),
        ("echo", MobCommand.Echo),
        ("echoaround", MobCommand.EchoAround),
        ("echoat", MobCommand.EchoAt),
        ("mload", MobCommand.MobLoad),
        ("oload", MobCommand.ObjectLoad),
        ("purge", MobCommand.Purge),
        ("goto", MobCommand.Goto),
        ("at", MobCommand.At),
        ("transfer", MobCommand.Transfer),
        ("gtransfer", MobCommand.GroupTransfer),
        ("otransfer", MobCommand.ObjectTransfer),
        ("force", MobCommand.Force),
        ("gforce", MobCommand.GroupForce),
        ("vforce", MobCommand.VnumForce),
        ("cast", MobCommand.Cast),
        ("damage", MobCommand.Damage),
        ("remember", MobCommand.Remember),
        ("forget", MobCommand.Forget),
        ("delay", MobCommand.Delay),
        ("cancel", MobCommand.Cancel),
        ("call", MobCommand.Call),
        ("flee", MobCommand.Flee),
        ("remove", MobCommand.Remove)
    };
}
