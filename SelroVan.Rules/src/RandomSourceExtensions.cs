namespace SelroVan.Rules
{
    using System;

    public static class RandomSourceExtensions
    {
        /// <summary>
        /// One-based dice: <c>number</c> rolls of a die with <c>size</c> faces.
        /// </summary>
        public static int Dice(this IRandomSource random, int number, int size)
        {
            if (random == null) throw new ArgumentNullException(nameof(random));
            // No dice, or dice with no faces, total 0 rather than throwing.
            if (number <= 0 || size <= 0) return 0;

            int total = 0;
            for (int die = 0; die < number; die++)
                total += random.Range(1, size);

            return total;
        }

        /// <summary>
        /// This value, give or take one, never below one. A roll of 0 to 3 is
        /// drawn once: 0 lowers the value, 3 raises it, and 1 or 2 leave it.
        /// </summary>
        public static int Fuzzy(this IRandomSource random, int value)
        {
            if (random == null) throw new ArgumentNullException(nameof(random));

            // Range is inclusive at both ends, so each of the four outcomes has one chance in
            // four.
            switch (random.Range(0, 3))
            {
                case 0: value--; break;
                case 3: value++; break;
                default: break;   // 1 and 2 leave the value as it is
            }
            // The floor applies even when nothing changed, so an input of 0 or less comes back as
            // 1.
            return Math.Max(1, value);
        }

        /// <summary>
        /// A to-hit roll from 0 to 19: five random bits, drawn again while they come to 20 or more.
        /// </summary>
        public static int ToHitRoll(this IRandomSource random)
        {
            if (random == null) throw new ArgumentNullException(nameof(random));

            int roll;
            do
            {
                // Five bits give 0 to 31; rerolling anything from 20 up keeps 0 to 19 equally
                // likely.
                roll = random.Bits(5);
            }
            while (roll >= 20);
            return roll;
        }
    }
}
