namespace SelroVan.Persistence
{
    // The child rows of a CharacterRecord. sqlite-net fills them by column alias, so each is a
    // class of public properties with a parameterless constructor.

    /// <summary>One item row, worn or carried.</summary>
    public class ItemSlotRow
    {
        /// <summary>Wear slot for a worn item; row slot for a carried one.</summary>
        public int Slot { get; set; }
        /// <summary>Template vnum; zero or less means resolve by name.</summary>
        public int Vnum { get; set; }
        /// <summary>The item's name, kept so the row stays legible and resolvable.</summary>
        public string Name { get; set; }
        /// <summary>How many copies the row stands for.</summary>
        public int Amount { get; set; }
        /// <summary>Health of a summoned creature the item holds.</summary>
        public int SummonedHealth { get; set; }
        /// <summary>Level of a summoned creature the item holds.</summary>
        public int SummonedLevel { get; set; }
        /// <summary>Experience of a summoned creature the item holds.</summary>
        public long SummonedExperience { get; set; }
        /// <summary>Row slot of the container holding this item; -1 when it is in no container.</summary>
        public int ContainerSlot { get; set; } = -1;
        /// <summary>The item's container flags as their bits.</summary>
        public int ContainerFlags { get; set; }
    }

    /// <summary>One affect, in its list position.</summary>
    public class AffectRow
    {
        /// <summary>Position in the affect list.</summary>
        public int Slot { get; set; }
        /// <summary>What the bitvector applies to.</summary>
        public int AffectWhere { get; set; }
        /// <summary>The skill or spell number.</summary>
        public int Type { get; set; }
        /// <summary>Level it was cast at.</summary>
        public int Level { get; set; }
        /// <summary>Time left; negative for permanent.</summary>
        public float TimeRemaining { get; set; }
        /// <summary>Apply location as its number.</summary>
        public int Location { get; set; }
        /// <summary>Amount applied.</summary>
        public int Modifier { get; set; }
        /// <summary>Flag bits set while it lasts.</summary>
        public int Bitvector { get; set; }
    }

    /// <summary>One known skill.</summary>
    public class SkillRow
    {
        /// <summary>Skill name, the key.</summary>
        public string Name { get; set; }
        /// <summary>Zero or less is a placeholder, not a known skill.</summary>
        public int Level { get; set; }
        /// <summary>Learned percentage.</summary>
        public float SuccessRate { get; set; }
        /// <summary>When a cast in progress ends.</summary>
        public double CastTimeEnd { get; set; }
        /// <summary>When the skill may be used again.</summary>
        public double CooldownEnd { get; set; }
    }

    /// <summary>One toolbar button.</summary>
    public class ToolbarRow
    {
        /// <summary>Button position.</summary>
        public int Slot { get; set; }
        /// <summary>Action kind as its number; zero is empty.</summary>
        public int Kind { get; set; }
        /// <summary>The action's id.</summary>
        public string Id { get; set; }
    }

    /// <summary>Kills of one victim.</summary>
    public class TrophyRow
    {
        /// <summary>Victim name.</summary>
        public string Victim { get; set; }
        /// <summary>Times killed.</summary>
        public int Kills { get; set; }
    }

    /// <summary>One running buff.</summary>
    public class BuffRow
    {
        /// <summary>Buff name, the key.</summary>
        public string Name { get; set; }
        /// <summary>Level it was given at.</summary>
        public int Level { get; set; }
        /// <summary>When it runs out.</summary>
        public double BuffTimeEnd { get; set; }
    }

    /// <summary>Progress on one quest.</summary>
    public class QuestRow
    {
        /// <summary>Quest name, the key.</summary>
        public string Name { get; set; }
        /// <summary>Steps done.</summary>
        public int Progress { get; set; }
        /// <summary>Whether it is finished.</summary>
        public bool Completed { get; set; }
    }

    /// <summary>The cooldown of one item category.</summary>
    public class ItemCooldownRow
    {
        /// <summary>Cooldown category, the key.</summary>
        public string Category { get; set; }
        /// <summary>When items of the category may be used again.</summary>
        public double CooldownEnd { get; set; }
    }
}
