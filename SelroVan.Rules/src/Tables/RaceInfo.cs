/*
 * Declares two immutable records for race data. RaceInfo bundles a race name, a player-selectable
 * switch and flag sets for act, affects, offence, damage immunity, resistance, vulnerability, body
 * form and parts. PlayerRaceInfo carries player-facing details plus a starting and a maximum value
 * for each of five stats. Those stat values are private and are read back by passing a Stat to
 * BaseStat or MaxStat.
 */
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Tables
{
    /// <summary>
    /// As a readonly struct, every field is set once in the constructor and cannot change
    /// afterwards.
    /// </summary>
    public readonly struct RaceInfo
    {
        public readonly string Name;
        public readonly bool PlayerSelectable;
        public readonly ActFlags Act;
        public readonly AffFlags Affects;
        public readonly OffFlags Offence;
        /// <summary>
        /// Immune, Resist and Vulnerable share the DamageFlags type, so one damage flag can appear
        /// in more than one of these sets.
        /// </summary>
        public readonly DamageFlags Immune;
        public readonly DamageFlags Resist;
        public readonly DamageFlags Vulnerable;
        public readonly FormFlags Form;
        public readonly PartFlags Parts;

        public RaceInfo(
            string name,
            bool playerSelectable,
            ActFlags act,
            AffFlags affects,
            OffFlags offence,
            DamageFlags immune,
            DamageFlags resist,
            DamageFlags vulnerable,
            FormFlags form,
            PartFlags parts)
        {
            Name = name;
            PlayerSelectable = playerSelectable;
            Act = act;
            Affects = affects;
            Offence = offence;
            Immune = immune;
            Resist = resist;
            Vulnerable = vulnerable;
            Form = form;
            Parts = parts;
        }
    }

    public readonly struct PlayerRaceInfo
    {
        public readonly string Name;
        public readonly string RaceName;
        public readonly string WhoName;
        public readonly int PointCost;
        public readonly Kingdom Kingdom;
        public readonly bool IsRemort;
        public readonly Size Size;
        public readonly string DisguisedName;
        public readonly string BonusSkill;
        public readonly string Description;

        /// <summary>
        /// Each stat is stored as its own field. Supporting another Stat therefore needs new fields
        /// here, new constructor parameters and a new case in both BaseStat and MaxStat.
        /// </summary>
        private readonly int baseStrength;
        private readonly int baseIntelligence;
        private readonly int baseWisdom;
        private readonly int baseDexterity;
        private readonly int baseConstitution;

        private readonly int maxStrength;
        private readonly int maxIntelligence;
        private readonly int maxWisdom;
        private readonly int maxDexterity;
        private readonly int maxConstitution;

        /// <summary>
        /// The ten trailing stat arguments are positional: five base values, then five maximums.
        /// Each group follows Strength, Intelligence, Wisdom, Dexterity, Constitution order. All
        /// are int, so swapping two compiles and silently stores the wrong stat.
        /// </summary>
        public PlayerRaceInfo(
            string name,
            string raceName,
            string whoName,
            int pointCost,
            Kingdom kingdom,
            bool isRemort,
            Size size,
            string disguisedName,
            string bonusSkill,
            string description,
            int baseStr, int baseInt, int baseWis, int baseDex, int baseCon,
            int maxStr, int maxInt, int maxWis, int maxDex, int maxCon)
        {
            Name = name;
            RaceName = raceName;
            WhoName = whoName;
            PointCost = pointCost;
            Kingdom = kingdom;
            IsRemort = isRemort;
            Size = size;
            DisguisedName = disguisedName;
            BonusSkill = bonusSkill;
            Description = description;

            baseStrength = baseStr;
            baseIntelligence = baseInt;
            baseWisdom = baseWis;
            baseDexterity = baseDex;
            baseConstitution = baseCon;

            maxStrength = maxStr;
            maxIntelligence = maxInt;
            maxWisdom = maxWis;
            maxDexterity = maxDex;
            maxConstitution = maxCon;
        }

        /// <summary>
        /// Returns the starting value for the given stat. Any Stat outside the five handled cases
        /// returns 0 rather than an error.
        /// </summary>
        public int BaseStat(Stat stat)
        {
            switch (stat)
            {
                case Stat.Strength:
                    return baseStrength;
                case Stat.Intelligence:
                    return baseIntelligence;
                case Stat.Wisdom:
                    return baseWisdom;
                case Stat.Dexterity:
                    return baseDexterity;
                case Stat.Constitution:
                    return baseConstitution;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Works like BaseStat but reads the maximum fields. The same five cases apply and any
        /// other Stat returns 0, so an unhandled stat reads as having a limit of 0.
        /// </summary>
        public int MaxStat(Stat stat)
        {
            switch (stat)
            {
                case Stat.Strength:
                    return maxStrength;
                case Stat.Intelligence:
                    return maxIntelligence;
                case Stat.Wisdom:
                    return maxWisdom;
                case Stat.Dexterity:
                    return maxDexterity;
                case Stat.Constitution:
                    return maxConstitution;
                default:
                    return 0;
            }
        }
    }
}
