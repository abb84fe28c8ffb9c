using System.Collections.Generic;

namespace SelroVan.Rules.Areas
{
    /// <summary>One <c>#ROOMS</c> entry.</summary>
    public sealed class RoomData
    {
        public int Vnum;
        public string Name = "";
        public string Description = "";
        public long RoomFlags;

        /// <summary>The sector number as written.</summary>
        public int Sector;

        /// <summary>Healing and mana regained here, in percent of normal.</summary>
        public int HealRate = 100;
        public int ManaRate = 100;

        public string Clan = "";
        public string Owner = "";

        /// <summary>The six exits, indexed by <see cref="Exit"/>; null where there is none.</summary>
        public readonly ExitData[] Exits = new ExitData[6];

        public readonly List<ExtraDescription> ExtraDescriptions = new List<ExtraDescription>();
    }
}
