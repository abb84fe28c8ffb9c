/*
 * Handles the player preference commands, each returning the reply to show the player, or null
 * when the character is missing (and, except for Wimpy, when it is an NPC). Title and Wimpy check
 * their argument and then write the value straight onto the character. The on/off switches are
 * driven by the static Switches table. Find looks up an entry by command word, ignoring case. IsOn
 * reads its state, and both AutoList and Toggle go through IsOn, so what the list shows and what a
 * toggle flips always agree.
 */
using System;
using System.Collections.Generic;
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Commands;

/// <summary>
/// The player-settings family: <c>title</c> (capped at 45 characters), <c>wimpy</c> (defaults
/// to a fifth of max health, refusing negatives and anything above half of it), and the
/// <c>auto*</c> switches with nospam/noprofanity (toggle a flag; an inverted switch is on while
/// its flag is clear).
/// </summary>
public static class PlayerSettings
{
    public const string TitleToWhat = "Change your title to what?";
    public const string Ok = "Ok.";
    public const int MaxTitleLength = 45;
    public const string TooBrave = "Your courage exceeds your wisdom.";
    public const string TooCowardly = "Such cowardice ill becomes you.";

    public static string Title(Character who, string argument)
    {
        if (who == null || who.IsNpc)
            return null;

        // Trimming happens before the cap, so surrounding spaces neither count toward the 45 nor
        // survive. A whitespace-only argument is treated as empty, and a 50-character title keeps
        // only its first 45 characters.
        var requested = (argument ?? "").Trim();
        if (requested.Length == 0)
            return TitleToWhat;

        if (requested.Length > MaxTitleLength)
            requested = requested.Substring(0, MaxTitleLength);

        who.Title = requested;
        return Ok;
    }

    /// <summary>
    /// Joins a name and a title: a punctuation first character (. , ! ?) appends directly,
    /// anything else appends after a space.
    /// </summary>
    public static string JoinTitle(string name, string title)
    {
        if (string.IsNullOrEmpty(title))
            return name;
        // A title starting with punctuation attaches with no space, so ("Bob", ", the bold") gives
        // "Bob, the bold", while ("Bob", "the bold") gives "Bob the bold". A null or empty title
        // returns the name unchanged.
        var first = title[0];
        return (first == '.' || first == ',' || first == '!' || first == '?')
            ? name + title
            : name + " " + title;
    }

    public static string Wimpy(Character who, string argument)
    {
        if (who == null)
            return null;

        var text = (argument ?? "").Trim();
        int requested;
        // An empty argument defaults to a fifth of max health using integer division, so 103 max
        // health gives 20. Text that does not parse as a number becomes 0, which passes both
        // checks and sets wimpy to zero.
        if (text.Length == 0)
            requested = who.MaxHealth / 5;
        else if (!int.TryParse(text, out requested))
            requested = 0;
        // The negative check runs before the upper bound. With 103 max health the upper limit is
        // 51, so 52 is refused and 51 is accepted.
        if (requested < 0)
            return TooBrave;
        if (requested > who.MaxHealth / 2)
            return TooCowardly;

        who.Wimpy = requested;
        return $"Wimpy set to {requested} hit points.";
    }

    /// <summary>
    /// Table order is the order AutoList prints. Find returns the first entry whose command
    /// matches, so command words must stay unique.
    /// </summary>
    public static readonly Switch[] Switches =
    {
        new Switch { Command = "autoassist", Flag = PlrFlags.AutoAssist, Description = "Automatically assist in combat", On = "You will now assist when needed.", Off = "Autoassist removed." },
        new Switch { Command = "autoexit", Flag = PlrFlags.AutoExit, Description = "Displays exits when using look", On = "Exits will now be displayed.", Off = "Exits will no longer be displayed." },
        new Switch { Command = "autogold", Flag = PlrFlags.AutoGold, Description = "Automatic corpse gold looting", On = "Automatic gold looting set.", Off = "Autogold removed." },
        new Switch { Command = "autoloot", Flag = PlrFlags.AutoLoot, Description = "Automatic looting of all corpses", On = "Automatic corpse looting set.", Off = "Autolooting removed." },
        new Switch { Command = "autosac", Flag = PlrFlags.AutoSac, Description = "Corpses will be sacrificed", On = "Automatic corpse sacrificing set.", Off = "Autosacrificing removed." },
        new Switch { Command = "autosplit", Flag = PlrFlags.AutoSplit, Description = "All gold earned is split w/group", On = "Automatic gold splitting set.", Off = "Autosplitting removed." },
        new Switch { Command = "nofollow", Flag = PlrFlags.NoFollow, Description = "You refuse followers", On = "You no longer accept followers.", Off = "You now accept followers." },
        new Switch { Command = "nosummon", Flag = PlrFlags.NoSummon, Description = "You cannot be summoned", On = "You are now immune to summoning.", Off = "You are no longer immune to summon." },
        new Switch { Command = "nospam", Flag = PlrFlags.NoSpam, Description = "No parry and dodge messages", On = "NOSPAM set You will no longer see parries and dodges..", Off = "NOSPAM removed." },
        new Switch { Command = "noprofanity", Flag = PlrFlags.ShowProfanity, Inverted = true, Description = "Coarse language is masked", On = "Profanity will be masked.", Off = "Profanity will no longer be masked." }
    };

    /// <summary>
    /// With Inverted set, the flag records the opposite of the switch. For example, noprofanity is
    /// on while ShowProfanity is clear.
    /// </summary>
    public sealed class Switch
    {
        public string Command;
        public PlrFlags Flag;
        public string Description;
        public string On, Off;
        public bool Inverted;
    }

    /// <summary>
    /// The autolist screen: each switch's name, its quoted description, and its state.
    /// </summary>
    public static List<string> AutoList(Character who)
    {
        var lines = new List<string>();
        if (who == null || who.IsNpc)
            return lines;
        lines.Add("   action          description               status");
        lines.Add("--------------------------------------------------------");
        // The command is padded to 12 columns, then the quoted description is added and the whole
        // is padded to 50 before the status. For example, "autoassist" plus its 32-character
        // quoted description makes 44 characters, padded to 50. Longer text pushes the status
        // right rather than being cut.
        foreach (var entry in Switches)
            lines.Add((entry.Command.PadRight(12) + "'" + entry.Description + "'")
                .PadRight(50) + (IsOn(who, entry) ? "ON" : "OFF"));
        return lines;
    }

    /// <summary>The single source of truth for switch state.</summary>
    public static bool IsOn(Character who, Switch s)
    {
        if (who == null || who.IsNpc || s == null)
            return false;
        bool on = (who.PlayerFlags & s.Flag) != 0;
        // Inverted and the flag bit combine as exclusive-or. For noprofanity with ShowProfanity
        // set, on is true and Inverted is true, so the result is false and the switch shows OFF.
        return s.Inverted != on;   // an inverted switch is on while its bit is clear
    }

    public static bool IsOn(Character who, string command) => IsOn(who, Find(command));

    public static Switch Find(string command)
    {
        foreach (var entry in Switches)
            if (string.Equals(entry.Command, command, StringComparison.OrdinalIgnoreCase))
                return entry;
        return null;
    }

    /// <summary>Flip a switch; returns the new state's wording (null = not a player switch).</summary>
    public static string Toggle(Character who, string command)
    {
        if (who == null || who.IsNpc)
            return null;
        var entry = Find(command);
        if (entry == null)
            return null;
        // Toggle reads the current state through IsOn and then writes the opposite bit. It returns
        // the wording of the new state, so an ON switch yields its Off text.
        if (IsOn(who, entry))
        {
            if (entry.Inverted)
                who.PlayerFlags |= entry.Flag;          // turning SHOW_* off = set the bit
            else
                who.PlayerFlags &= ~entry.Flag;
            return entry.Off;
        }
        if (entry.Inverted)
            who.PlayerFlags &= ~entry.Flag;
        else
            who.PlayerFlags |= entry.Flag;
        return entry.On;
    }

    /// <summary>
    /// Has tests the raw bit and ignores Inverted. For noprofanity it therefore reports the
    /// opposite of IsOn.
    /// </summary>
    public static bool Has(Character who, PlrFlags flag) =>
        who != null && !who.IsNpc && (who.PlayerFlags & flag) != 0;
}
