/*
 * Maps skill and spell names to the effect entries that carry them out. The Entries array is read
 * once, when the type is initialised, into a case-ignoring dictionary for lookup and a name list
 * sorted by spell-table position for Names. Find tries an exact trimmed match first, then asks the
 * spell table to turn the text into a full table name and looks that up. SkillExecution treats a
 * table name that Find cannot match as a known skill with no effect yet.
 */
using System;
using System.Collections.Generic;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Combat
{
    /// <summary>
    /// Every skill and spell effect written in this folder, by name. A name in the spell table
    /// with no entry here has no effect yet, and nothing stands in for it.
    /// </summary>
    public static class SkillEffects
    {
        /// <summary>
        /// Static initialisers run in text order, so this array must stay above ByName and
        /// OrderedNames; moved below them, Index and Order would run while it is still null and
        /// fail.
        /// </summary>
        private static readonly SkillEffectEntry[] Entries =
        {
            ChargeSkill.Entry,
            StunSkill.Entry,
            MendSkill.Entry,
            EnvenomSkill.Entry,
            AreaSpells.TremorEntry,
            AttackSpells.Entry("magic missile", DamageClass.Energy),
            AttackSpells.Entry("chill touch", DamageClass.Cold),
            AttackSpells.Entry("shocking grasp", DamageClass.Lightning),
            AttackSpells.Entry("lightning bolt", DamageClass.Lightning),
            AttackSpells.Entry("burning hands", DamageClass.Fire),
            AttackSpells.Entry("colour spray", DamageClass.Light),
            AttackSpells.Entry("fireball", DamageClass.Fire),
            AttackSpells.Entry("acid blast", DamageClass.Acid),
            AttackSpells.Entry("demonfire", DamageClass.Negative),
            AttackSpells.Entry("smite", DamageClass.Holy),
            AttackSpells.Entry("flamestrike", DamageClass.Fire),
            AttackSpells.Entry("energy drain", DamageClass.Negative),
            AttackSpells.Entry("cause light", DamageClass.Harm),
            AttackSpells.Entry("cause serious", DamageClass.Harm),
            AttackSpells.Entry("cause critical", DamageClass.Harm),
            BreathSpells.AcidBreathEntry,
            BreathSpells.LightningBreathEntry,
            BreathSpells.FireBreathEntry,
            BreathSpells.FrostBreathEntry,
            BreathSpells.FirestormEntry,
            BreathSpells.GasBreathEntry,
            CharmSpell.Entry,
            BlessingSpells.FrenzyEntry,
            BlessingSpells.BlessEntry,
            BlessingSpells.CurseEntry,
            BlessingSpells.HealEntry,
            BlessingSpells.RefreshEntry,
            CreationSpells.CreateWaterEntry,
            CreationSpells.CreateFoodEntry,
            CreationSpells.CreateSpringEntry,
            CreationSpells.FloatingDiscEntry,
            CreationSpells.ContinualLightEntry,
            DivinationSpells.LocateObjectEntry,
            DivinationSpells.FarsightEntry,
            EnchantSpells.ArmourEntry,
            EnchantSpells.WeaponEntry,
            LesserItemSpells.IdentifyEntry,
            LesserItemSpells.DetectPoisonEntry,
            LesserItemSpells.FireproofEntry,
            LesserItemSpells.CreateRoseEntry,
            LesserItemSpells.ChangeSexEntry,
            LesserItemSpells.HeatMetalEntry,
            LesserItemSpells.VentriloquateEntry,
            LightningSpells.ChainLightningEntry,
            LightningSpells.CallLightningEntry,
            RechargeSpell.Entry,
            RoomSpells.EarthquakeEntry,
            RoomSpells.FaerieFogEntry,
            RoomSpells.CalmEntry,
            RoomSpells.HolyWordEntry,
            RoomSpells.MassHealingEntry,
            RoomSpells.MassInvisEntry,
            SummonSpells.ServantEntry,
            SummonSpells.GuardianEntry,
            SummonSpells.MountEntry,
            SummonSpells.DecoyEntry,
            SummonSpells.AnimateDeadEntry,
            TravelSpells.WordOfRecallEntry,
            TravelSpells.TeleportEntry,
            TravelSpells.GateEntry,
            TravelSpells.SummonEntry,
            TravelSpells.PortalEntry,
            TravelSpells.NexusEntry,
            WeatherSpells.ControlWeatherEntry,
        };

        private static readonly Dictionary<string, SkillEffectEntry> ByName = Index();

        private static readonly string[] OrderedNames = Order();

        private static Dictionary<string, SkillEffectEntry> Index()
        {
            // Case is ignored here, so "Fireball" and "fireball" are the same key, just as skill
            // cooldown names compare without case.
            var byName = new Dictionary<string, SkillEffectEntry>(StringComparer.OrdinalIgnoreCase);
            // A name listed twice keeps the later entry, because the indexer overwrites where Add
            // would throw during type initialisation.
            foreach (SkillEffectEntry entry in Entries) byName[entry.Name] = entry;
            return byName;
        }

        private static string[] Order()
        {
            // Spell table order, so the toolbar and the skill book list them as the table does.
            var names = new List<string>();
            foreach (SkillEffectEntry entry in Entries) names.Add(entry.Name);
            // Sorting by table index: if "fireball" stands before "magic missile" in the spell
            // table, it comes first here, though it is listed later in Entries.
            names.Sort((a, b) => SpellTable.IndexOf(a).CompareTo(SpellTable.IndexOf(b)));
            return names.ToArray();
        }

        /// <summary>Every registered name, in spell table order.</summary>
        public static IReadOnlyList<string> Names => OrderedNames;

        /// <summary>
        /// The entry for a name, ignoring case; a prefix of a table name finds that name's entry.
        /// Null when there is none.
        /// </summary>
        public static SkillEffectEntry? Find(string name)
        {
            // Null, empty or blank input finds nothing, before either lookup is tried.
            if (string.IsNullOrWhiteSpace(name)) return null;
            // An exact, case-ignoring hit on the trimmed name, so " Fireball " finds "fireball"
            // without consulting the table.
            if (ByName.TryGetValue(name.Trim(), out SkillEffectEntry entry)) return entry;

            // Otherwise the spell table is asked, so a shorter text such as a prefix can resolve
            // to a full table name that is then looked up here.
            SpellInfo? spell = SpellTable.Find(name);
            // A name the table knows but that has no registered entry falls through to null, which
            // SkillExecution.Use reports as its no-effect refusal.
            if (spell != null && spell.Value.name != null && ByName.TryGetValue(spell.Value.name, out entry)) return entry;
            return null;
        }

        /// <summary>Whether a name (or a prefix of one) has an effect.</summary>
        public static bool Has(string name) => Find(name) != null;
    }
}
