namespace SelroVan.Rules.Areas
{
    /// <summary>A <c>NdM+B</c> triple as a mobile file writes it: 1d20+100 is one d20 plus 100.</summary>
    public struct DiceData
    {
        public int Number;
        /// <summary>
        /// Type is the number of sides on each die.
        /// </summary>
        public int Type;
        public int Bonus;

        public override string ToString() => string.Format("{0}d{1}+{2}", Number, Type, Bonus);
    }
}
