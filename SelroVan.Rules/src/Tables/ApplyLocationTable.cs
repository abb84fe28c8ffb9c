/*
 * Turns an ApplyLocation into the words an affect's description uses. Each named location has its
 * own word or phrase.
 */
namespace SelroVan.Rules.Tables;

/// <summary>The words an affect's location is described with ("Affects hit roll by 2").</summary>
public static class ApplyLocationTable
{
    /// <summary>The location's words; a value outside the enum reads "(unknown)".</summary>
    public static string Describe(ApplyLocation location)
    {
        // Several words differ from the enum names: Hit reads "hp", Move "moves", Ac "armor
        // class", Exp "experience".
        switch (location)
        {
            case ApplyLocation.None: return "none";
            case ApplyLocation.Strength: return "strength";
            case ApplyLocation.Dexterity: return "dexterity";
            case ApplyLocation.Intelligence: return "intelligence";
            case ApplyLocation.Wisdom: return "wisdom";
            case ApplyLocation.Constitution: return "constitution";
            case ApplyLocation.Sex: return "sex";
            case ApplyLocation.Class: return "class";
            case ApplyLocation.Level: return "level";
            case ApplyLocation.Age: return "age";
            case ApplyLocation.Height: return "height";
            case ApplyLocation.Weight: return "weight";
            case ApplyLocation.Mana: return "mana";
            case ApplyLocation.Hit: return "hp";
            case ApplyLocation.Move: return "moves";
            case ApplyLocation.Gold: return "gold";
            case ApplyLocation.Exp: return "experience";
            case ApplyLocation.Ac: return "armor class";
            case ApplyLocation.HitRoll: return "hit roll";
            case ApplyLocation.DamRoll: return "damage roll";
            // Saves and SavingParalysis share one value.
            case ApplyLocation.Saves: return "saves";
            case ApplyLocation.SavingRod: return "save vs rod";
            case ApplyLocation.SavingPetrify: return "save vs petrification";
            case ApplyLocation.SavingBreath: return "save vs breath";
            case ApplyLocation.SavingSpell: return "save vs spell";
            // SpellAffect reads "none", the same as None, so both print as "none" in a
            // description.
            case ApplyLocation.SpellAffect: return "none";
            // Reached by any number cast to ApplyLocation that matches no named value.
            default: return "(unknown)";
        }
    }
}
