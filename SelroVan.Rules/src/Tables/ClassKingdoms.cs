using System;

namespace SelroVan.Rules.Tables;

/// <summary>
/// Which callings a kingdom trains. No table of the rules ties a class to a kingdom, so every
/// class in <see cref="ClassTable"/> is open to every kingdom.
/// </summary>
public static class ClassKingdoms
{
    /// <summary>Whether <paramref name="kingdom"/> trains <paramref name="className"/>.</summary>
    public static bool IsAvailable(string className, Kingdom kingdom)
    {
        return ClassTable.TryGet(className, out _);
    }
}
