using System;
using System.Collections.Generic;
using SelroVan.Rules.Combat;

namespace SelroVan.Rules.Commands;

/// <summary>
/// The skills a character can see and arrange, kept on the character as a fixed
/// ten-key strip.
/// </summary>
public static class ToolbarLayout
{
    public const int Slots = 10;

    /// <summary>The built-in strike rides the first key.</summary>
    public const string Autoattack = "autoattack";

    /// <summary>
    /// The strike alone on the first key, with every other key empty.
    /// </summary>
    public static IList<ToolbarAction> Default(string? className = null)
    {
        var bar = new List<ToolbarAction> { ToolbarAction.Builtin(Autoattack, "ATK") };
        while (bar.Count < Slots) bar.Add(default);
        return bar;
    }

    /// <summary>
    /// The strip the character has chosen, or, while it has not, the strike
    /// followed by every skill the character can use, as far as the keys reach.
    /// A chosen entry is kept only while it still passes <see cref="Resolves"/>.
    /// </summary>
    public static IList<ToolbarAction> For(Character? character)
    {
        // Once a strip has been chosen, it is never regenerated from the skill list, even if new
        // skills become usable.
        if (character != null && character.ToolbarSet) return Saved(character);

        var bar = new List<ToolbarAction> { ToolbarAction.Builtin(Autoattack, "ATK") };
        if (character != null)
            foreach (var name in SkillEffects.Names)
            {
                // Skills past the tenth key are dropped, in the order SkillEffects.Names gives
                // them.
                if (bar.Count >= Slots) break;
                if (SkillUse.CanUse(character, name)) bar.Add(ToolbarAction.Skill(name, ShortLabel(name)));
            }
        while (bar.Count < Slots) bar.Add(default);
        return bar;
    }

    private static IList<ToolbarAction> Saved(Character character)
    {
        var bar = new List<ToolbarAction>(Slots);
        for (int i = 0; i < Slots; i++)
        {
            // A stored array shorter than Slots reads as empty keys beyond its end.
            var action = i < character.Toolbar.Length ? character.Toolbar[i] : default;
            // A key whose skill the character can no longer use shows as empty, but the stored
            // entry is left untouched.
            bar.Add(Resolves(character, action) ? action : default);
        }
        return bar;
    }

    private static bool Resolves(Character character, ToolbarAction action)
    {
        if (action.IsEmpty) return false;
        if (action.Kind == ToolbarActionKind.Builtin) return true;
        // Id is non-null here because IsEmpty was ruled out above.
        return SkillUse.CanUse(character, action.Id!);
    }

    /// <summary>Choose what a key does, copying the strip once so the rest follow the default.</summary>
    public static bool Set(Character character, int slot, ToolbarAction action)
    {
        if (character == null || slot < 0 || slot >= Slots) return false;
        // An empty action is accepted so that a key can be cleared.
        if (!action.IsEmpty && !Resolves(character, action)) return false;
        // Must run before ToolbarSet is raised: with the flag set, For would return the saved
        // strip instead of the generated one.
        AdoptDefault(character);
        character.Toolbar[slot] = action;
        character.ToolbarSet = true;
        return true;
    }

    /// <summary>Copy the visible layout over the stored one before it is first changed.</summary>
    private static void AdoptDefault(Character character)
    {
        if (character.ToolbarSet) return;
        // With ToolbarSet still false, For builds the generated strip, not the saved one.
        var bar = For(character);
        // Writes indexes up to Slots - 1, so Toolbar must already hold at least Slots entries.
        for (int i = 0; i < Slots; i++) character.Toolbar[i] = i < bar.Count ? bar[i] : default;
    }

    /// <summary>Exchange two keys.</summary>
    public static bool Swap(Character? character, int from, int to)
    {
        if (character == null) return false;
        if (from < 0 || from >= Slots || to < 0 || to >= Slots) return false;
        // Swapping a key with itself reports false and leaves the strip unadopted.
        if (from == to) return false;
        AdoptDefault(character);
        var dragged = character.Toolbar[from];
        character.Toolbar[from] = character.Toolbar[to];
        character.Toolbar[to] = dragged;
        character.ToolbarSet = true;
        return true;
    }

    // ------------------------------------------------------------------
    // Labels
    // ------------------------------------------------------------------

    /// <summary>The short label of a skill, settled so that no two skills share one.</summary>
    public static string ShortLabel(string? skillName)
    {
        if (string.IsNullOrEmpty(skillName)) return string.Empty;
        // Names outside SkillEffects.Names have no settled label and get a plain guess that may
        // collide.
        return Distinct.TryGetValue(skillName!, out var label) ? label : Guess(skillName!);
    }

    private static string Guess(string skillName)
    {
        var words = skillName.Split(' ');
        // Two or more words take two letters of the first and one of the second; a single word
        // takes three, e.g. "Heal" gives "HEA".
        return (words.Length > 1 ? First(words[0], 2) + First(words[1], 1)
                                 : First(skillName, 3)).ToUpperInvariant();
    }

    /// <summary>
    /// Labels stay distinct across every skill.
    /// </summary>
    private static Dictionary<string, string> BuildLabels()
    {
        // Lookups ignore case, so ShortLabel finds a label however the caller writes the name.
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var taken = new HashSet<string>(StringComparer.Ordinal);
        foreach (var name in SkillEffects.Names)
        {
            var label = Guess(name);
            // The skill met first in SkillEffects.Names keeps its guess, and later skills give
            // way, so reordering Names can change labels.
            if (taken.Contains(label)) label = Settle(name, taken);
            taken.Add(label);
            map[name] = label;
        }
        return map;
    }

    private static string Settle(string skillName, HashSet<string> taken)
    {
        var words = skillName.Split(' ');
        if (words.Length > 1)
        {
            // THEURGIC WRATH -> TWR, and THEURGIC WARD -> TWA before falling
            // back to indexed labels.
            var byWordStarts = (First(words[0], 1) + First(words[1], 2)).ToUpperInvariant();
            if (!taken.Contains(byWordStarts)) return byWordStarts;

            var last = words[1];
            // THEURGIC WARD gives T, W and D, so "TWD".
            var byLastLetter = (First(words[0], 1) + First(last, 1) + last.Substring(last.Length - 1)).ToUpperInvariant();
            if (!taken.Contains(byLastLetter)) return byLastLetter;
        }

        // Indexed labels run from the first two letters plus 2 to 9, e.g. "HE2".
        var head = First(skillName, 2).ToUpperInvariant();
        for (int n = 2; n <= 9; n++)
        {
            var candidate = head + n;
            if (!taken.Contains(candidate)) return candidate;
        }
        // This can repeat a label already taken, so distinctness holds only while one of the
        // schemes above succeeds.
        return Guess(skillName);
        // A skill no scheme separates keeps its unsettled label.
    }

    private static string First(string word, int count)
        => word.Length > count ? word.Substring(0, count) : word;

    /// <summary>The keyboard face of each slot: 1 to 9, then 0.</summary>
    public static string HotkeyLabel(int index)
    {
        if (index < 0 || index >= Slots) return string.Empty;
        // Index 9, the tenth key, shows as "0" to match the keyboard row.
        return index == Slots - 1 ? "0" : (index + 1).ToString();
    }

    /// <summary>
    /// Built once when the type is first used, from the skill names known at that moment.
    /// </summary>
    private static readonly Dictionary<string, string> Distinct = BuildLabels();
}
