using System.Collections.Generic;

namespace SelroVan.Rules.Flags
{
    /// <summary>
    /// The player classes grouped under the class wear-flag bit that governs the equipment they
    /// may use.
    /// </summary>
    public static class ClassArchetypeTable
    {
        /// <summary>
        /// Keyed by single class bits; a class missing from every array maps to no wear flag.
        /// </summary>
        public static readonly Dictionary<WearFlags, string[]> Groups = new Dictionary<WearFlags, string[]>
        {
            { WearFlags.Warrior,      new[] { "Warrior", "Barbarian" } },
            { WearFlags.MidWarrior,   new[] { "Ranger", "Knight", "Warlock" } },
            { WearFlags.Mage,         new[] { "Mage", "Illusionist" } },
            { WearFlags.Healer,       new[] { "Cleric", "Druid", "Necromancer" } },
            { WearFlags.Rogue,        new[] { "Assassin", "Bard" } },
        };
    }
}
