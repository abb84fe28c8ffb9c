using System;
using System.Collections.Generic;

namespace SelroVan.Persistence
{
    /// <summary>
    /// One character in its table form: the characters row plus the rows of its child tables.
    ///
    /// Codes and counts only, never Rules enums; <see cref="CharacterMapping"/> converts to and
    /// from the live character.
    /// </summary>
    public class CharacterRecord
    {
        /// <summary>The key of the row and of every child row.</summary>
        public string Name { get; set; }
        /// <summary>The owning account.</summary>
        public string Account { get; set; }
        /// <summary>Class name as the class table spells it.</summary>
        public string Class { get; set; }
        /// <summary>Race name as the race table spells it.</summary>
        public string Race { get; set; }
        /// <summary>The kingdom as its number; -1 (Kingdom.None) when the row has none.</summary>
        public int Side { get; set; } = -1;
        /// <summary>short.MinValue means the row has no alignment yet.</summary>
        public int Alignment { get; set; } = short.MinValue;
        /// <summary>Current sex as its number.</summary>
        public int Sex { get; set; }
        /// <summary>Sex at creation as its number.</summary>
        public int OriginalSex { get; set; }
        /// <summary>World position, x.</summary>
        public float X { get; set; }
        /// <summary>World position, y.</summary>
        public float Y { get; set; }
        /// <summary>Level.</summary>
        public int Level { get; set; }
        /// <summary>Trust level for administrative commands.</summary>
        public int Trust { get; set; }
        /// <summary>Experience points.</summary>
        public long Experience { get; set; }
        /// <summary>Permanent hit points.</summary>
        public int PermHit { get; set; }
        /// <summary>Permanent mana.</summary>
        public int PermMana { get; set; }
        /// <summary>Permanent movement.</summary>
        public int PermMove { get; set; }
        /// <summary>Unspent training sessions.</summary>
        public int Trains { get; set; }
        /// <summary>Current health.</summary>
        public int Health { get; set; }
        /// <summary>Current mana.</summary>
        public int Mana { get; set; }
        /// <summary>Base strength.</summary>
        public int Strength { get; set; }
        /// <summary>Base intelligence.</summary>
        public int Intelligence { get; set; }
        /// <summary>Base wisdom.</summary>
        public int Wisdom { get; set; }
        /// <summary>Base dexterity.</summary>
        public int Dexterity { get; set; }
        /// <summary>Base constitution.</summary>
        public int Constitution { get; set; }
        /// <summary>Combat strategy as its number.</summary>
        public int Strategy { get; set; }
        /// <summary>Gold carried.</summary>
        public long Gold { get; set; }
        /// <summary>Silver carried.</summary>
        public long Silver { get; set; }
        /// <summary>War points, the leaderboard's measure.</summary>
        public int WarPoints { get; set; }
        /// <summary>Enemies killed.</summary>
        public int EnemiesKilled { get; set; }
        /// <summary>Legends killed.</summary>
        public int LegendsKilled { get; set; }
        /// <summary>Players killed.</summary>
        public int PlayerKilled { get; set; }
        /// <summary>Final blows dealt.</summary>
        public int FinalBlows { get; set; }
        /// <summary>Raids taken part in.</summary>
        public int Raids { get; set; }
        /// <summary>Player flags as their bits.</summary>
        public int PlayerFlags { get; set; }
        /// <summary>Wizard invisibility level.</summary>
        public int InvisLevel { get; set; }
        /// <summary>Drunkenness.</summary>
        public int ConditionDrunk { get; set; }
        /// <summary>Fullness.</summary>
        public int ConditionFull { get; set; }
        /// <summary>Thirst.</summary>
        public int ConditionThirst { get; set; }
        /// <summary>Hunger.</summary>
        public int ConditionHunger { get; set; }
        /// <summary>Guild name, empty for none.</summary>
        public string Guild { get; set; }
        /// <summary>Title shown after the name.</summary>
        public string Title { get; set; }
        /// <summary>Which of the two toolbar sets is showing.</summary>
        public bool ToolbarSet { get; set; }
        /// <summary>Whether the character is in the world.</summary>
        public bool Online { get; set; }
        /// <summary>When the record was last written.</summary>
        public DateTime LastSaved { get; set; }

        /// <summary>Carried items, worn containers' contents included.</summary>
        public List<ItemSlotRow> Inventory { get; set; } = new List<ItemSlotRow>();
        /// <summary>Worn items, one row per wear slot.</summary>
        public List<ItemSlotRow> Equipment { get; set; } = new List<ItemSlotRow>();
        /// <summary>Item cooldowns by category.</summary>
        public List<ItemCooldownRow> ItemCooldowns { get; set; } = new List<ItemCooldownRow>();
        /// <summary>Known skills.</summary>
        public List<SkillRow> Skills { get; set; } = new List<SkillRow>();
        /// <summary>Toolbar buttons.</summary>
        public List<ToolbarRow> Toolbar { get; set; } = new List<ToolbarRow>();
        /// <summary>Kills per victim.</summary>
        public List<TrophyRow> Trophy { get; set; } = new List<TrophyRow>();
        /// <summary>Running buffs.</summary>
        public List<BuffRow> Buffs { get; set; } = new List<BuffRow>();
        /// <summary>Quest progress.</summary>
        public List<QuestRow> Quests { get; set; } = new List<QuestRow>();
        /// <summary>Affects in their list order.</summary>
        public List<AffectRow> Affects { get; set; } = new List<AffectRow>();
    }
}
