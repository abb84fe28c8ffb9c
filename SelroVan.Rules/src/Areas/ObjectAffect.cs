namespace SelroVan.Rules.Areas
{
    /// <summary>
    /// An <c>A</c> or <c>F</c> record of an object: a modifier to a location, and for <c>F</c>
    /// the bits it sets, with where they go (A, I, R or V). <c>A</c> records carry '\0'.
    /// </summary>
    public sealed class ObjectAffect
    {
        public char Where;
        public int Location;
        public int Modifier;
        public long BitVector;
    }
}
