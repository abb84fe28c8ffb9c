using System;
using System.Collections.Generic;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Items;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Areas
{
    /// <summary>
    /// Turns object parse data into item templates, using the
    /// <see cref="ItemTypeTable"/> lookup and the per-type value meanings.
    /// </summary>
    public static class ObjectImporter
    {
        /// <summary>Converts one object parse record into a template.</summary>
        public static ItemTemplate Import(ObjectData data)
        {
            // A null record yields a null template, so the area overload can add nulls to its list
            // and Register can pass them on.
            if (data == null) return null;

            ItemTemplate template = new ItemTemplate
            {
                Vnum = data.Vnum,
                Name = data.Name,
                ShortDescription = data.ShortDescription,
                Type = ItemTypeTable.Get(data.ItemType),
                WearFlags = (WearFlags)data.WearFlags,
                ExtraFlags = (ItemExtraFlags)data.ExtraFlags,
                Level = data.Level,
                Weight = data.Weight,
                Cost = data.Cost,
                Condition = data.Condition,
            };

            // Values are read after Type is set, because the switch in ApplyValues picks the slot
            // meanings from the resolved type.
            ApplyValues(data, template);
            ApplyAffects(data, template);
            return template;
        }

        /// <summary>Converts every object in an area.</summary>
        public static List<ItemTemplate> Import(AreaFile area)
        {
            List<ItemTemplate> templates = new List<ItemTemplate>();
            // A null area gives an empty list, so Register returns zero rather than throwing.
            if (area == null) return templates;

            foreach (ObjectData data in area.Objects)
            {
                templates.Add(Import(data));
            }
            return templates;
        }

        /// <summary>Imports an area's objects into the catalogue. Returns how many were registered.</summary>
        public static int Register(AreaFile area)
        {
            int registered = 0;
            // Every imported template is counted, including a null one from a null record.
            foreach (ItemTemplate template in Import(area))
            {
                ItemCatalog.Register(template);
                registered++;
            }
            return registered;
        }

        /// <summary>
        /// Reads the five raw values according to what the item type means
        /// for them. The keyword forms are resolved through
        /// <see cref="ObjectData.ValueWords"/>.
        /// </summary>
        private static void ApplyValues(ObjectData data, ItemTemplate template)
        {
            // The slots are read by index 0 to 4, so Values needs at least five entries for the
            // types that read the higher slots.
            long[] v = data.Values;

            switch (template.Type)
            {
                case ItemType.Weapon:
                    template.WeaponClass = WeaponTable.ClassFor(data.ValueWords[0]);
                    template.DiceNumber = (int)v[1];
                    template.DiceSize = (int)v[2];
                    template.DamageType = AttackTable.DamageClassFor(data.ValueWords[3]);
                    template.WeaponFlags = (WeaponType)(int)v[4];
                    break;

                case ItemType.Armor:
                    template.WithArmour((int)v[0], (int)v[1], (int)v[2], (int)v[3]);
                    break;

                case ItemType.Container:
                    // Capacity, flags, key vnum, max weight per item, weight
                    // multiplier. A value of zero or less in the multiplier
                    // slot means a hundred percent.
                    template.Capacity = (int)v[0];
                    template.ContainerFlags = (ContainerFlags)(int)v[1];
                    template.KeyVnum = (int)v[2];
                    template.MaxItemWeight = (int)v[3];
                    // A negative key vnum is stored as zero.
                    if (template.KeyVnum < 0) template.KeyVnum = 0;
                    // For example, 0 or -5 gives 100 and 150 gives 150.
                    template.WeightMultiplier = v[4] > 0 ? (int)v[4] : 100;
                    break;

                case ItemType.Food:
                    template.FullHours = (int)v[0];
                    template.NourishHours = (int)v[1];
                    // Slot 2 is never read for food; only nonzero in slot 3 marks it poisoned.
                    template.Poisoned = v[3] != 0;
                    break;

                case ItemType.DrinkContainer:
                case ItemType.Fountain:
                    template.LiquidCapacity = (int)v[0];
                    template.LiquidAmount = (int)v[1];
                    template.LiquidName = data.ValueWords[2] ?? "";
                    template.Poisoned = v[3] != 0;
                    break;

                case ItemType.Light:
                case ItemType.Dark:
                    // Only slot 2 holds the hours; slots 0 and 1 are ignored for lights.
                    template.LightHours = (int)v[2];
                    break;

                case ItemType.Furniture:
                    // People, weight allowance, postures, heal and mana percents.
                    template.FurnitureCapacity = (int)v[0];
                    template.Postures = (FurnitureFlags)(int)v[2];
                    template.HealPercent = (int)v[3];
                    template.ManaPercent = (int)v[4];
                    break;

                case ItemType.Wand:
                case ItemType.Staff:
                    // Spell level, charges when full, charges left, spell name.
                    template.SpellLevel = (int)v[0];
                    template.MaxCharges = (int)v[1];
                    template.ChargesLeft = (int)v[2];
                    template.SpellName = data.ValueWords[3];
                    break;

                case ItemType.Treasure:
                case ItemType.Money:
                case ItemType.Key:
                case ItemType.Boat:
                case ItemType.CorpseNpc:
                case ItemType.CorpsePc:
                    // Nothing to read for these types.
                    break;
            }
        }

        /// <summary>
        /// Copies the item's effects whose <c>Where</c> is zero as
        /// modifiers on the template.
        /// </summary>
        private static void ApplyAffects(ObjectData data, ItemTemplate template)
        {
            foreach (ObjectAffect affect in data.Affects)
            {
                // Only entries with Where zero become modifiers; every other Where is skipped.
                if (affect.Where != 0) continue;

                template.WithModifier((ApplyLocation)affect.Location, affect.Modifier);
            }
        }
    }
}
