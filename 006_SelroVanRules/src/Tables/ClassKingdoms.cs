using System;

namespace SelroVan.Rules.Tables;

/// <summary>
/// Which callings a kingdom trains. Knights serve only good Tier and necromancers only evil
/// Undermountain; every other class, and every class outside a kingdom, is open.
/// </summary>
public static class ClassKingdoms
{
    public static bool IsAvailable(string className, Kingdom kingdom)
    {
        if (string.Equals(className, "knight", StringComparison.OrdinalIgnoreCase))
            return kingdom == Kingdom.Tier || kingdom == Kingdom.None;
        if (string.Equals(className, "necromancer", StringComparison.OrdinalIgnoreCase))
            return kingdom == Kingdom.Undermountain || kingdom == Kingdom.None;
        return true;
    }
}
