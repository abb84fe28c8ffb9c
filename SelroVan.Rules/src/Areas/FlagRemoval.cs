namespace SelroVan.Rules.Areas
{
    /// <summary>A mobile's <c>F</c> line: bits to take out of one flag field after the race merge.</summary>
    public sealed class FlagRemoval
    {
        /// <summary>The field, by its short word (act, aff, off, imm, res, vul, for, par).</summary>
        public string Field = "";
        public long Bits;
    }
}
