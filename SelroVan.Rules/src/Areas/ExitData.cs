namespace SelroVan.Rules.Areas
{
    /// <summary>One <c>D</c> line of a room: an exit through one door.</summary>
    public sealed class ExitData
    {
        /// <summary>Which door, as an <see cref="Exit"/> index.</summary>
        public int Door;
        public string Description = "";
        public string Keyword = "";

        /// <summary>The lock state as written: 0 none, 1 a door, 2 pick-proof.</summary>
        public int Locks;

        /// <summary>The key's object vnum; 0 or less for none.</summary>
        public int Key;

        /// <summary>The room the exit leads to.</summary>
        public int ToVnum;
    }
}
