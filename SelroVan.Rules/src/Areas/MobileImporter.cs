/*
 * Turns each MobileData that AreaReader fills into a MobTemplate. Plain values are copied, dice
 * are copied field by field, and the position, sex and size words are resolved against small name
 * tables by case-folded prefix, each with its own default. The flag fields are then cast into
 * their enum types, the race's bits are ORed in when RaceTable knows the race, and the F-line
 * removals are applied last in file order. Because removals come after the merge, an F line can
 * clear a bit that only the race supplied.
 */
using System.Collections.Generic;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Areas
{
    /// <summary>
    /// Turns a mobile as read from a file into a template, applying the race merge and
    /// the <c>F</c>-line removals.
    /// </summary>
    public static class MobileImporter
    {
        public static MobTemplate Import(MobileData data)
        {
            // A null mobile gives a null template, not an exception.
            if (data == null) return null;

            MobTemplate template = new MobTemplate
            {
                Vnum = data.Vnum,
                Group = data.Group,
                Name = data.Name,
                ShortDescription = data.ShortDescription,
                LongDescription = data.LongDescription,
                Level = data.Level,
                Alignment = data.Alignment,
                HitRoll = data.HitRoll,
                Wealth = data.Wealth,
                Race = AreaRaceNames.Resolve(data.Race),
                Material = data.Material,
                Hit = Dice(data.Hit),
                Mana = Dice(data.Mana),
                Damage = Dice(data.Damage),
                DamageTypeIndex = AttackTable.IndexOf(data.DamageType),
                StartPosition = PositionNamed(data.StartPosition),
                DefaultPosition = PositionNamed(data.DefaultPosition),
                Sex = SexNamed(data.Sex),
                Size = SizeNamed(data.Size)
            };

            // Armour already holds AC points (file value times 10), so the values are copied
            // without scaling.
            for (int i = 0; i < 4 && i < data.Armour.Length; i++) template.ArmourClass[i] = data.Armour[i];

            ApplyRaceMerge(data, template);
            // Must stay after ApplyRaceMerge; swapping the two would let race bits come back after
            // an F line had cleared them.
            ApplyFlagRemovals(data, template);
            return template;
        }

        /// <summary>Imports every mobile in an area file.</summary>
        public static List<MobTemplate> Import(AreaFile area)
        {
            List<MobTemplate> templates = new List<MobTemplate>();
            // A null area gives an empty list, never null.
            if (area == null) return templates;

            // A null entry in Mobiles is added as a null template, since Import returns null for
            // it.
            foreach (MobileData data in area.Mobiles)
                templates.Add(Import(data));
            return templates;
        }

        /// <summary>
        /// Race bits are only ORed on, so the merge can add bits to the file's flags but never
        /// clear any.
        /// </summary>
        private static void ApplyRaceMerge(MobileData data, MobTemplate template)
        {
            // ACT_IS_NPC is bit 0; set it directly.
            template.Act = (ActFlags)((int)data.Act | 1);
            template.AffectedBy = (AffFlags)data.AffectedBy;
            template.Off = (OffFlags)data.OffenceFlags;
            template.Immune = (DamageFlags)data.ImmuneFlags;
            template.Resist = (DamageFlags)data.ResistFlags;
            template.Vulnerable = (DamageFlags)data.VulnerableFlags;
            template.Form = (FormFlags)data.Form;
            template.Parts = (PartFlags)data.Parts;

            RaceInfo race;
            // For a race RaceTable does not know, the template keeps only the file's flags, with
            // bit 0 of Act set.
            if (!RaceTable.TryGet(template.Race, out race)) return;

            template.Act |= race.Act;
            template.AffectedBy |= race.Affects;
            template.Off |= race.Offence;
            template.Immune |= race.Immune;
            template.Resist |= race.Resist;
            template.Vulnerable |= race.Vulnerable;
            template.Form |= race.Form;
            template.Parts |= race.Parts;
        }

        private static void ApplyFlagRemovals(MobileData data, MobTemplate template)
        {
            foreach (FlagRemoval removal in data.FlagRemovals)
            {
                // Any prefix of the field name, case-folded.
                string field = (removal.Field ?? "").ToLowerInvariant();
                // The first matching branch wins, and a field of one to three letters is needed:
                // "a" clears act bits, not aff; "affect" matches nothing because it is longer than
                // "aff"; an empty or unmatched field changes nothing. For example, field "act"
                // with bits 6 turns Act 7 into 1.
                if (Prefixes(field, "act")) template.Act = (ActFlags)((int)template.Act & ~(int)removal.Bits);
                else if (Prefixes(field, "aff")) template.AffectedBy = (AffFlags)((int)template.AffectedBy & ~(int)removal.Bits);
                else if (Prefixes(field, "off")) template.Off = (OffFlags)((int)template.Off & ~(int)removal.Bits);
                else if (Prefixes(field, "imm")) template.Immune = (DamageFlags)((int)template.Immune & ~(int)removal.Bits);
                else if (Prefixes(field, "res")) template.Resist = (DamageFlags)((int)template.Resist & ~(int)removal.Bits);
                else if (Prefixes(field, "vul")) template.Vulnerable = (DamageFlags)((int)template.Vulnerable & ~(int)removal.Bits);
                else if (Prefixes(field, "for")) template.Form = (FormFlags)((int)template.Form & ~(int)removal.Bits);
                else if (Prefixes(field, "par")) template.Parts = (PartFlags)((int)template.Parts & ~(int)removal.Bits);
            }
        }

        /// <summary>Whether <paramref name="word"/> is a non-empty prefix of <paramref name="of"/>, case-folded.</summary>
        private static bool Prefixes(string word, string of)
            => word.Length > 0 && word.Length <= of.Length && string.Compare(of, 0, word, 0, word.Length, System.StringComparison.OrdinalIgnoreCase) == 0;

        private static DiceRoll Dice(DiceData dice)
            => new DiceRoll { Number = dice.Number, Type = dice.Type, Bonus = dice.Bonus };

        /// <summary>
        /// Index of the first table entry the name matches by prefix, case-folded.
        /// -1 on no match.
        /// </summary>
        private static int IndexOfName(string[] names, string name)
        {
            if (string.IsNullOrEmpty(name)) return -1;
            // The first entry in table order wins, so "s" resolves to "stunned" (index 3) before
            // "sleeping", "sitting" or "standing". A name longer than an entry, or null or empty,
            // never matches it.
            for (int i = 0; i < names.Length; i++)
                if (names[i].Length >= name.Length && string.Compare(names[i], 0, name, 0, name.Length, System.StringComparison.OrdinalIgnoreCase) == 0)
                    return i;
            return -1;
        }

        /// <summary>
        /// Each table's index is cast straight to its enum, so entry order must match the enum
        /// values.
        /// </summary>
        private static readonly string[] PositionNames = { "dead", "mortally wounded", "incapacitated", "stunned", "sleeping", "resting", "sitting", "fighting", "standing" };
        private static readonly string[] SexNames = { "none", "male", "female", "either" };
        private static readonly string[] SizeNames = { "tiny", "small", "medium", "large", "huge", "giant" };

        /// <summary>The position the name matches, defaulting to standing.</summary>
        public static Position PositionNamed(string name)
        {
            int index = IndexOfName(PositionNames, name);
            // An unknown, empty or null name gives Standing, not an error.
            return index >= 0 ? (Position)index : Position.Standing;
        }

        /// <summary>The sex the name matches, defaulting to none.</summary>
        public static Sex SexNamed(string name)
        {
            int index = IndexOfName(SexNames, name);
            // For example, "e" matches "either" at index 3, and "fem" matches "female" at index 2.
            return index >= 0 ? (Sex)index : Sex.None;
        }

        /// <summary>The size the name matches, defaulting to medium.</summary>
        public static Size SizeNamed(string name)
        {
            int index = IndexOfName(SizeNames, name);
            // "g" gives giant at index 5; anything unmatched falls back to Medium.
            return index >= 0 ? (Size)index : Size.Medium;
        }

        /// <summary>Whether the name is found in the position table.</summary>
        public static bool IsKnownPosition(string name) => IndexOfName(PositionNames, name) >= 0;

        /// <summary>Whether the name is found in the sex table.</summary>
        public static bool IsKnownSex(string name) => IndexOfName(SexNames, name) >= 0;

        /// <summary>Whether the name is found in the size table.</summary>
        public static bool IsKnownSize(string name) => IndexOfName(SizeNames, name) >= 0;
    }
}
