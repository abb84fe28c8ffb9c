using System.Collections.Generic;

namespace SelroVan.Rules.Areas
{
    /// <summary>
    /// The raw content of one <c>#OBJECTS</c> entry.
    ///
    /// The five value fields keep the word/number distinction: a slot that holds a
    /// word is kept in <see cref="ValueWords"/>, everything else in <see cref="Values"/>.
    /// </summary>
    public sealed class ObjectData
    {
        public int Vnum;
        public string Name = "";
        public string ShortDescription = "";
        public string Description = "";
        public string Material = "";
        public string ItemType = "";

        public long ExtraFlags;
        public long WearFlags;

        public int Level;
        public int Weight;
        /// <summary>
        /// Cost is a long, but ReadNumber returns an int, so a cost above the int range cannot be
        /// read.
        /// </summary>
        public long Cost;

        /// <summary>The condition letter as written.</summary>
        public char ConditionLetter;

        /// <summary><see cref="ConditionLetter"/> resolved to a 0..100 percentage.</summary>
        public int Condition = 100;

        /// <summary>The five value slots, exactly as written.</summary>
        public readonly long[] Values = new long[5];

        /// <summary>The same five slots where they held a word (a spell, a liquid or a weapon type).</summary>
        public readonly string[] ValueWords = new string[5];

        /// <summary>True where <see cref="ValueWords"/> holds a word rather than a number.</summary>
        public readonly bool[] ValueIsWord = new bool[5];

        public readonly List<ObjectAffect> Affects = new List<ObjectAffect>();
        public readonly List<ExtraDescription> ExtraDescriptions = new List<ExtraDescription>();
    }
}
