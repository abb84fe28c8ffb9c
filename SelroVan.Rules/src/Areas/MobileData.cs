using System.Collections.Generic;

namespace SelroVan.Rules.Areas
{
    /// <summary>
    /// The raw content of one <c>#MOBILES</c> entry: what the file says, before the race
    /// merge.
    /// </summary>
    public sealed class MobileData
    {
        public int Vnum;
        public string Name = "";
        public string ShortDescription = "";
        public string LongDescription = "";
        public string Description = "";

        /// <summary>The race as written, e.g. "bug". <see cref="AreaRaceNames"/> resolves it.</summary>
        public string Race = "";

        /// <summary>Raw bits. <see cref="MobileImporter"/> ORs in <c>Race.Act</c> and keeps ACT_IS_NPC.</summary>
        public long Act;

        /// <summary>Raw bits. <see cref="MobileImporter"/> ORs in <c>Race.Affects</c>.</summary>
        public long AffectedBy;

        public int Alignment;

        public int Group;

        public int Level;

        public int HitRoll;

        public DiceData Hit;
        public DiceData Mana;
        public DiceData Damage;

        /// <summary>Stored verbatim.</summary>
        public string DamageType = "";

        /// <summary>In AC points, i.e. the file value times 10.</summary>
        public readonly int[] Armour = new int[4];

        public long OffenceFlags;
        public long ImmuneFlags;
        public long ResistFlags;
        public long VulnerableFlags;

        public string StartPosition = "";
        public string DefaultPosition = "";
        public string Sex = "";
        public int Wealth;
        public long Form;
        public long Parts;
        public string Size = "";
        public string Material = "";

        /// <summary>The <c>F</c> lines: flag bits to remove after the race merge, in file order.</summary>
        public readonly List<FlagRemoval> FlagRemovals = new List<FlagRemoval>();

        /// <summary>The <c>M</c> lines: mob programs attached to the mobile.</summary>
        public readonly List<MobProgram> Programs = new List<MobProgram>();
    }

    /// <summary>One <c>M</c> line: a mob program attached to the mobile.</summary>
    public sealed class MobProgram
    {
        public int Vnum;

        public string Trigger = "";

        public string Phrase = "";
    }
}
