using System;
using System.Collections.Generic;
using System.IO;
using SelroVan.Rules.Items;
using SelroVan.Rules.Npc;

namespace SelroVan.Rules.Areas
{
    /// <summary>
    /// Loads every area file in a folder into the running world: rooms into
    /// <see cref="WorldRooms"/>, mobiles (with their shops) into <see cref="MobCatalog"/>, objects
    /// into <see cref="ItemCatalog"/> and mob programs into <see cref="MobProgLibrary"/>. A file
    /// that cannot be read is reported and skipped; the others still load.
    /// <para>
    /// The lists beside the area files are read first: <c>exclude.lst</c> (rooms left out),
    /// <c>placement.lst</c> (where each area stands) and <c>library.lst</c> (areas that only
    /// lend their mobiles, objects and programs, and put no rooms in the world).
    /// </para>
    /// </summary>
    public static class AreaLoader
    {
        /// <summary>The area files' extension.</summary>
        public const string Pattern = "*.are";

        /// <summary>Loads the folder; an absent folder loads nothing and is no failure.</summary>
        public static AreaLoadReport LoadAll(string directory)
        {
            var report = new AreaLoadReport();
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory)) return report;

            ReadLists(directory, report.Failures);
            MobProgLibrary.Clear();

            // In name order, so a vnum two files define always ends with the same one.
            string[] paths = Directory.GetFiles(directory, Pattern);
            Array.Sort(paths, StringComparer.OrdinalIgnoreCase);

            foreach (string path in paths)
            {
                string name = Path.GetFileName(path);
                try
                {
                    AreaFile area = AreaReader.Read(File.ReadAllText(path), name);
                    Register(area, report);
                    report.Areas++;
                }
                catch (Exception failure)
                {
                    report.Failures.Add(name + ": " + failure.Message);
                }
            }

            // Programs are checked once every file is in, since a mobile may name a program that
            // a later file defines.
            MobProgLibrary.Verify();
            foreach (string rejected in MobProgLibrary.Rejected) report.Failures.Add("mob program: " + rejected);
            foreach (string dangling in MobProgLibrary.Dangling) report.Failures.Add("mob program: " + dangling);

            return report;
        }

        /// <summary>Puts one read area into the world, counting what it gave.</summary>
        private static void Register(AreaFile area, AreaLoadReport report)
        {
            AreaExclusions.Apply(area);

            if (!AreaLibraries.IsLibrary(area.FileName))
            {
                WorldRooms.Register(area);
                report.Rooms += area.Rooms.Count;
            }

            var templates = new Dictionary<int, MobTemplate>();
            foreach (MobTemplate template in MobileImporter.Import(area))
            {
                MobCatalog.Register(template);
                templates[template.Vnum] = template;
                report.Mobiles++;
            }

            foreach (ShopData data in area.Shops)
            {
                // A shop is kept by a mobile of this file or of one loaded before it.
                if (!templates.TryGetValue(data.Keeper, out MobTemplate keeper)
                    && !MobCatalog.TryGet(data.Keeper, out keeper))
                {
                    report.Failures.Add(area.FileName + ": shop keeper " + data.Keeper + " is no mobile.");
                    continue;
                }
                keeper.Shop = ShopOf(data);
            }

            report.Objects += ObjectImporter.Register(area);
            MobProgLibrary.Add(area);
        }

        /// <summary>A shop line as the shop the keeper runs.</summary>
        private static Shop ShopOf(ShopData data)
        {
            var shop = new Shop
            {
                Keeper = data.Keeper,
                ProfitBuy = data.ProfitBuy,
                ProfitSell = data.ProfitSell,
                OpenHour = data.OpenHour,
                CloseHour = data.CloseHour,
            };
            for (int i = 0; i < Shop.MaxTrade && i < data.BuyTypes.Length; i++)
                shop.BuyTypes[i] = (ItemType)data.BuyTypes[i];
            return shop;
        }

        /// <summary>Reads the lists beside the area files afresh; each problem becomes a failure line.</summary>
        private static void ReadLists(string directory, List<string> failures)
        {
            AreaExclusions.Clear();
            AreaPlacements.Clear();
            AreaLibraries.Clear();

            AreaExclusions.Read(ReadIfThere(directory, AreaExclusions.FileName, failures), failures);
            AreaPlacements.Read(ReadIfThere(directory, AreaPlacements.FileName, failures), failures);
            AreaLibraries.Read(ReadIfThere(directory, AreaLibraries.FileName, failures), failures);
        }

        private static string ReadIfThere(string directory, string fileName, List<string> failures)
        {
            string path = Path.Combine(directory, fileName);
            if (!File.Exists(path)) return null;
            try
            {
                return File.ReadAllText(path);
            }
            catch (Exception failure)
            {
                failures.Add(fileName + ": " + failure.Message);
                return null;
            }
        }
    }
}
