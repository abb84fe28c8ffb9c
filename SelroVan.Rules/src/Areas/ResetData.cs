namespace SelroVan.Rules.Areas
{
    /// <summary>
    /// One <c>#RESETS</c> line: the command letter (M, O, P, G, E, D or R) and up to four
    /// arguments, whose meaning the letter decides.
    /// </summary>
    public sealed class ResetData
    {
        public char Command;
        public int Arg1;
        public int Arg2;
        public int Arg3;
        public int Arg4;
    }
}
