namespace SelroVan.Rules
{
    using System;

    /// <summary>
    /// Production IRandomSource implementation backed by System.Random.
    /// Tests can seed it, or supply their own source.
    /// </summary>
    public class SystemRandomSource : IRandomSource
    {
        private readonly System.Random random;

        public SystemRandomSource()
        {
            // Unseeded, so results differ from run to run.
            random = new System.Random();
        }

        public SystemRandomSource(int seed)
        {
            random = new System.Random(seed);
        }

        public int Range(int fromInclusive, int toInclusive)
        {
            // An empty or reversed range returns the lower bound instead of letting Next throw.
            if (fromInclusive >= toInclusive)
                return fromInclusive;

            // Next's upper bound is exclusive, hence the + 1 to include toInclusive.
            return random.Next(fromInclusive, toInclusive + 1);
        }

        /// <summary>
        /// 1 to 100 inclusive.
        /// </summary>
        public int Percent() => random.Next(1, 101);
        /// <summary>
        /// 5 bits give 0 to 31; 31 or more bits would overflow the shift.
        /// </summary>
        public int Bits(int bits) => bits <= 0 ? 0 : random.Next(0, 1 << bits);
    }
}
