using System.Collections.Generic;

namespace SelroVan.Rules.Areas
{
    /// <summary>
    /// Everything one area file holds, as <see cref="AreaReader"/> reads it: the header, the
    /// rooms, mobiles, objects, resets, shops and mob programs.
    /// </summary>
    public sealed class AreaFile
    {
        /// <summary>The file's own name on disk, e.g. "midgaard.are".</summary>
        public string FileName = "";

        /// <summary>The file name the header declares, which need not match the one on disk.</summary>
        public string DeclaredFileName = "";

        public string Name = "";
        public string Credits = "";
        public string Builders = "";
        public int MinVnum;
        public int MaxVnum;
        public int Security;

        public readonly List<RoomData> Rooms = new List<RoomData>();
        public readonly List<MobileData> Mobiles = new List<MobileData>();
        public readonly List<ObjectData> Objects = new List<ObjectData>();
        public readonly List<ResetData> Resets = new List<ResetData>();
        public readonly List<ShopData> Shops = new List<ShopData>();

        /// <summary>Mob program sources by program vnum.</summary>
        public readonly Dictionary<int, string> MobPrograms = new Dictionary<int, string>();

        /// <summary>Sections the reader knows but does not read, in file order.</summary>
        public readonly List<string> SkippedSections = new List<string>();
    }
}
