using System;
using System.Collections.Generic;

namespace SelroVan.Rules.World;

/// <summary>
/// Where the world's people and their carryable things live right now — the seam
/// the rules' own systems reach through without knowing what actually holds the
/// populations.
/// </summary>
/// <remarks>
/// Both readers may be unset, and an <c>…OrEmpty</c> sibling stands in for each:
/// a host runtime assigns them once at startup, and a test that never starts one
/// gets "nobody here"/"nothing here" rather than a NullReferenceException.
/// </remarks>
public static class Population
{
    /// <summary>Everyone in the world right now — null when no world is running, as in a test host.</summary>
    public static Func<IReadOnlyList<Character>>? Everyone;

    /// <summary>Every item wherever it is, inventories and rooms and corpses both.</summary>
    public static Func<IEnumerable<LocatedItem>>? Items;

    /// <summary>
    /// Everyone, or nobody when no world is running.
    /// </summary>
    public static IReadOnlyList<Character> EveryoneOrEmpty()
    {
        // A reader that is set but returns null also gives the empty list.
        return Everyone?.Invoke() ?? Array.Empty<Character>();
    }

    /// <summary>Every item, or none when no world is running.</summary>
    public static IEnumerable<LocatedItem> ItemsOrEmpty()
    {
        return Items?.Invoke() ?? Array.Empty<LocatedItem>();
    }
}
