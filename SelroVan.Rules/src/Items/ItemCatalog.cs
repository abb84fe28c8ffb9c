using System;
using System.Collections.Generic;

namespace SelroVan.Rules.Items;

/// <summary>
/// Item templates by vnum (C: the item index <c>get_obj_index</c>
/// reads).
/// </summary>
/// <remarks>
/// A template is a port type whose fields trace to
/// <c>OBJ_INDEX_DATA</c>; the catalog stands in for the C's
/// hashed vnum index. Vnums are the identity and stay the keys; the
/// name table is a lookup convenience for exact, unambiguous keywords.
/// </remarks>
public static class ItemCatalog
{
    /// <summary>
    /// The first vnum content invented for this port takes.
    /// </summary>
    public const int PortNativeVnumStart = 900_000;

    /// <summary>
    /// Marks a keyword shared by two different vnums; vnums must be positive, so -1 never clashes
    /// with a real one.
    /// </summary>
    private const int Ambiguous = -1;
    private static readonly Dictionary<int, ItemTemplate> byVnum = new();
    private static readonly Dictionary<string, int> byName = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Stores <paramref name="template"/> under its vnum. A vnum
    /// shadows any earlier one, the C's newest-assignment order.
    /// </summary>
    /// <exception cref="ArgumentException">The template carries no vnum — a vnum is the item's identity and single source of truth.</exception>
    public static void Register(ItemTemplate template)
    {
        if (template == null) throw new ArgumentNullException(nameof(template));
        // Zero and negative vnums are rejected before anything is stored, leaving both tables
        // unchanged.
        if (template.Vnum <= 0)
            throw new ArgumentException(
                $"Item '{template.Name}' has no vnum. The vnum is the identity -- a " +
                $"template without one cannot be stored, referenced by a reset, or " +
                $"persisted. Content invented for this port takes one from {PortNativeVnumStart} up.",
                nameof(template));

        // Re-registering a vnum replaces its template without touching the name table's entry for
        // the old name.
        byVnum[template.Vnum] = template;
        if (string.IsNullOrEmpty(template.Name)) return;

        // A name seen with a second vnum turns Ambiguous and stays so; re-registering the same
        // vnum keeps it resolvable.
        if (byName.TryGetValue(template.Name, out int existing))
        {
            if (existing != template.Vnum) byName[template.Name] = Ambiguous;
        }
        else
        {
            byName[template.Name] = template.Vnum;
        }
    }

    /// <summary>Exact vnum lookup (C: <c>get_obj_index</c>).</summary>
    public static bool TryGet(int vnum, out ItemTemplate template) =>
        byVnum.TryGetValue(vnum, out template);

    /// <summary>Exact keyword lookup; ambiguous keywords are not resolved.</summary>
    public static bool TryGetByName(string name, out ItemTemplate template)
    {
        template = null;
        if (string.IsNullOrEmpty(name)) return false;

        // Ambiguous and unknown names both report failure the same way.
        if (!byName.TryGetValue(name, out int v) || v == Ambiguous) return false;
        return byVnum.TryGetValue(v, out template);
    }

    /// <summary>
    /// Instantiates a fresh item from its template
    /// (C: <c>create_object</c>).
    /// </summary>
    public static Item Create(int vnum)
    {
        // An unknown vnum yields null rather than throwing; each call builds a separate instance.
        return byVnum.TryGetValue(vnum, out var template) ? new Item(template) : null;
    }

    /// <summary>Every registered template, in no particular order.</summary>
    public static IEnumerable<ItemTemplate> All => byVnum.Values;

    public static int Count => byVnum.Count;

    public static void Clear()
    {
        // Both tables are cleared together so no name can point at a missing vnum.
        byVnum.Clear();
        byName.Clear();
    }
}
