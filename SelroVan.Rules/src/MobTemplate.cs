namespace SelroVan.Rules
{
    using SelroVan.Rules.Flags;

    /// <summary>
    /// A dice expression: &lt;number&gt; dice of &lt;type&gt; faces plus &lt;bonus&gt;.
    /// One shape, so rolling it is one method instead of a three-line caller each.
    /// </summary>
    public struct DiceRoll
    {
        /// <summary>
        /// Number dice of Type faces; Bonus is added once per roll, not per die.
        /// </summary>
        public int Number, Type, Bonus;

        public DiceRoll(int number, int type, int bonus)
        {
            Number = number;
            Type = type;
            Bonus = bonus;
        }

        /// <summary>
        /// Zero or negative Number or Type rolls 0 through Dice, leaving only the Bonus.
        /// </summary>
        public int Roll(IRandomSource random) => random.Dice(Number, Type) + Bonus;
        public int Minimum => Number + Bonus;
        /// <summary>
        /// 3d6+2 gives Minimum 5 and Maximum 20.
        /// </summary>
        public int Maximum => Number * Type + Bonus;

        public override string ToString() => $"{Number}d{Type}+{Bonus}";
    }

    /// <summary>
    /// The catalog's shape of a mobile, before it becomes one: its identity,
    /// its race, its dice and its wealth.
    /// </summary>
    public class MobTemplate
    {
        /// <summary>The sex value that asks for the sex to be chosen at random.</summary>
        public const int RandomSex = 3;

        /// <summary>
        /// Must be positive to be accepted by MobCatalog.Register.
        /// </summary>
        public int Vnum;

        public Size Size = Size.Medium;

        public string Name = "";
        public string ShortDescription = "";
        public string LongDescription = "";

        public int Level;
        public int Alignment;

        /// <summary>The group this mobile belongs to; 0 for none.</summary>
        public int Group;

        /// <summary>The wares and the hours; null for a mobile that trades in nothing.</summary>
        public SelroVan.Rules.Items.Shop Shop;

        /// <summary>The race name, looked up in the race table when the mobile is built.</summary>
        public string Race = "";

        /// <summary>What the mobile is made of.</summary>
        public string Material = "";

        /// <summary>
        /// Four entries in the order pierce, bash, slash, exotic, the order ApplyArmour copies
        /// them.
        /// </summary>
        public int[] ArmourClass = new int[4];

        // Every template starts standing; a context that places differently sets
        // these after the build.
        public Position StartPosition = Position.Standing;
        public Position DefaultPosition = Position.Standing;

        /// <summary>Behaviour bits.</summary>
        public ActFlags Act;
        public OffFlags Off;
        public DamageFlags Immune;
        public DamageFlags Resist;
        public DamageFlags Vulnerable;
        public AffFlags AffectedBy;

        public Sex Sex;
        public int HitRoll;

        public DiceRoll Hit;
        public DiceRoll Mana;
        public DiceRoll Damage;

        /// <summary>An index into the attack table.</summary>
        public int DamageTypeIndex;

        /// <summary>Total money in copper; the mobile gets it as gold and silver, a hundred to the gold.</summary>
        public long Wealth;

        /// <summary>What sort of body this is.</summary>
        public FormFlags Form;

        /// <summary>Which body parts it owns.</summary>
        public PartFlags Parts;
    }
}
