using SelroVan.Rules.Combat;
using SelroVan.Rules.Commands;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Groups;
using SelroVan.Rules.Items;
using SelroVan.Rules.Progression;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules
{
    /// <summary>
    /// A combatant: a player or a mob. Mutable in-world state: stats, pools,
    /// position, flags, equipment and timed affects.
    ///
    /// Fields with no meaningful value yet exist with neutral defaults so the shape
    /// is stable while their systems land.
    /// </summary>
    public class Character
    {
        /// <summary>
        /// Whether this is a mob rather than a player.
        /// </summary>
        public bool IsNpc;

        /// <summary>The default visible title.</summary>
        public const string DefaultTitle = "the newbie. <Please set title soon type 'help title'>";

        public Sex Sex;

        public Sex OriginalSex;

        public int WarPoints;

        public int EnemiesKilled;

        public int LegendsKilled;

        public int PlayerKilled;

        public int FinalBlows;

        public int Raids;

        public long Experience;

        public int Trust;
        public int PermHit;
        public int PermMana;
        public int PermMove;
        public int Trains;

        /// <summary>Alignment, -1000 .. 1000.</summary>
        public int Alignment;

        /// <summary>Good at least this well.</summary>
        public const int GoodThreshold = 350;

        /// <summary>Evil at most this far.</summary>
        public const int EvilThreshold = -350;

        /// <summary>The floor an alignment is clamped to.</summary>
        public const int AlignmentMin = -1000;

        /// <summary>The ceiling an alignment is clamped to.</summary>
        public const int AlignmentMax = 1000;

        /// <summary>Alignment >= 350 is good.</summary>
        public bool IsGood
        {
            get
            {
                return Alignment >= GoodThreshold;
            }
        }

        /// <summary>Alignment &lt;= -350 is evil.</summary>
        public bool IsEvil
        {
            get
            {
                return Alignment <= EvilThreshold;
            }
        }

        /// <summary>Neither good nor evil.</summary>
        public bool IsNeutral
        {
            get
            {
                return !IsGood && !IsEvil;
            }
        }

        /// <summary>Clamps an alignment to -1000 .. 1000.</summary>
        public static int ClampAlignment(int alignment)
        {
            // Out-of-range alignments are pulled to the nearest bound, for example 1200 becomes
            // 1000.
            if (alignment < AlignmentMin)
            {
                return AlignmentMin;
            }

            if (alignment > AlignmentMax)
            {
                return AlignmentMax;
            }

            return alignment;
        }

        /// <summary>The prototype a mob was built from.</summary>
        public int MobVnum;

        public int MobGroup;

        /// <summary>The group this character belongs to, if any.</summary>
        public PlayerGroup Group;

        /// <summary>The character whose invitation is pending.</summary>
        public Character PendingInvite;

        /// <summary>
        /// The number of stats.
        /// </summary>
        public const int StatCount = 5;

        /// <summary>The floor of a derived stat.</summary>
        public const int StatFloor = 3;

        /// <summary>The ceiling of a derived stat.</summary>
        public const int StatCeiling = 25;

        // Pools and position, with the clamping accessors.

        /// <summary>Hit points.</summary>
        public int Health;

        /// <summary>Mana.</summary>
        public int Mana;

        /// <summary>Movement points.</summary>
        public int Stamina;

        /// <summary>Maximum hit points.</summary>
        public int MaxHealth;

        /// <summary>Maximum mana.</summary>
        public int MaxMana;

        /// <summary>Maximum movement points.</summary>
        public int MaxStamina;

        /// <summary>
        /// Where the fight puts the character.
        /// </summary>
        public float X;

        /// <summary>See <see cref="X"/>.</summary>
        public float Y;

        /// <summary>The skill being cast, if any.</summary>
        public SkillCast Casting;

        // Race and affects.

        /// <summary>The race's natural affects.</summary>
        public AffFlags RaceAffects;

        /// <summary>Affects the character holds of its own, outside the affect list.</summary>
        public AffFlags SelfAffects;

        public OffFlags OffenceFlags;

        public ActFlags ActFlags;

        /// <summary>The race's immunities.</summary>
        public DamageFlags RaceImmune;

        /// <summary>The race's resistances.</summary>
        public DamageFlags RaceResist;

        /// <summary>The race's vulnerabilities.</summary>
        public DamageFlags RaceVulnerable;

        // Combat.

        /// <summary>Hit roll bonus.</summary>
        public int HitRoll;

        public int HitRollFromAffects;

        /// <summary>Damage roll bonus.</summary>
        public int DamRoll;

        public int DamRollFromAffects;

        /// <summary>Saving throw, from gear and affects.</summary>
        public int SavingThrow;

        public bool HasShield;

        /// <summary>Max hit point bonus from equipment and affects.</summary>
        public int MaxHealthFromAffects;

        /// <summary>Max mana bonus from equipment and affects.</summary>
        public int MaxManaFromAffects;

        /// <summary>
        /// Armour class of an unarmoured character in every category.
        /// </summary>
        public const int UnarmouredClass = 100;

        public int ArmourFromAffects;

        // Flags.

        public PlrFlags PlayerFlags;

        public int InvisLevel;

        // Fighting.

        /// <summary>Hit points below which a player flees.</summary>
        public int Wimpy;

        public float DisengageSeconds;

        /// <summary>The character being fought, if any.</summary>
        public Character Fighting;

        /// <summary>One slot per worn location.</summary>
        public const int WearLocationCount = 20;

        public bool ToolbarSet;

        /// <summary>Coin carried, as Gold and Silver denominations.</summary>
        public long Gold;

        public long Silver;

        /// <summary>Accumulated play time in seconds.</summary>
        public long PlayedSeconds;

        /// <summary>The highest level a mortal can play at.</summary>
        public const int MortalMaxLevel = 70;

        /// <summary>The highest level a player can reach.</summary>
        public const int MaxLevel = 75;

        /// <summary>The highest NPC level experience is computed at.</summary>
        public const int NpcExperienceMaxLevel = 55;

        /// <summary>The experience spanned by one level.</summary>
        public const int ExperiencePerLevel = 2500;

        /// <summary>
        /// Whether experience still comes: gain stops at the mortal cap.
        /// </summary>
        public bool CanGainExperience
        {
            get
            {
                // Experience stops at level 70, though MaxLevel allows 75.
                return Level < MortalMaxLevel;
            }
        }

        public string Name = "";

        /// <summary>The account this character belongs to.</summary>
        public string Account = "";

        /// <summary>The title shown after the name.</summary>
        public string Title = DefaultTitle;

        /// <summary>
        /// The kingdom affiliation; None where none is held.
        /// </summary>
        public Kingdom Kingdom = SelroVan.Rules.Kingdom.None;

        /// <summary>The class chosen in character creation.</summary>
        public string ClassName = "";

        /// <summary>The race chosen in character creation.</summary>
        public string RaceName = "";

        public int Level = 1;

        public readonly SelroVan.Rules.War.TrophyList Trophy = new SelroVan.Rules.War.TrophyList();

        /// <summary>
        /// Base and modifier are kept apart so a recompute can zero modifiers without losing
        /// trained values.
        /// </summary>
        private readonly int[] baseStats = new int[StatCount];
        private readonly int[] modStats = new int[StatCount];

        /// <summary>The active posture.</summary>
        public Position Position = SelroVan.Rules.Position.Standing;

        /// <summary>The posture the character returns to.</summary>
        public Position DefaultPosition = SelroVan.Rules.Position.Standing;

        public Strategy Strategy = SelroVan.Rules.Strategy.Engage;

        public Size Size = SelroVan.Rules.Size.Medium;

        public readonly SkillCooldowns Cooldowns = new SkillCooldowns();

        /// <summary>Timed character affects.</summary>
        public readonly System.Collections.Generic.List<CharacterAffect> Affects = new System.Collections.Generic.List<CharacterAffect>();

        /// <summary>
        /// The character's four conditions.
        /// </summary>
        public int[] Conditions = { 0, 48, 48, 48 };

        /// <summary>Learned skills and spells.</summary>
        public readonly SkillSet Skills = new SkillSet();

        // Worn equipment and inventory.

        public Item WornAt(WearLocation location)
        {
            // WearLocation.None maps to no slot and reads as empty; any other location must index
            // the 20-slot array.
            return location == SelroVan.Rules.WearLocation.None ? null : worn[(int)location];
        }

        public void SetWornAt(WearLocation location, Item item)
        {
            // Writes to None are dropped silently.
            if (location != SelroVan.Rules.WearLocation.None)
            {
                worn[(int)location] = item;
            }
        }

        /// <summary>Items not worn.</summary>
        public readonly System.Collections.Generic.List<Item> Inventory = new System.Collections.Generic.List<Item>();

        /// <summary>
        /// Carried items that could not yet be resolved.
        /// </summary>
        public readonly System.Collections.Generic.List<UnresolvedItem> UnresolvedItems = new System.Collections.Generic.List<UnresolvedItem>();

        /// <summary>The toolbar's ten slots.</summary>
        public readonly ToolbarAction[] Toolbar = new ToolbarAction[ToolbarLayout.Slots];

        public string Guild = "";

        /// <summary>
        /// The equipped weapon in each hand.
        /// </summary>
        public WeaponProfile MainHand = WeaponProfile.Unarmed;
        public WeaponProfile OffHand = WeaponProfile.Unarmed;

        /// <summary>
        /// Armour class per damage category (pierce, bash, slash, exotic). 100 is
        /// unarmoured; lower is better.
        /// </summary>
        public readonly int[] Armour = { UnarmouredClass, UnarmouredClass, UnarmouredClass, UnarmouredClass };

        private readonly Item[] worn = new Item[WearLocationCount];

        public bool TryGetClass(out ClassInfo info) => ClassTable.TryGet(ClassName, out info);

        public override string ToString()
        {
            return $"{Name} (level {Level} {ClassName}, {Kingdom})";
        }

        /// <summary>The character's own base value of a stat.</summary>
        public int BaseStat(Stat stat) => baseStats[(int)stat];

        /// <summary>Stores a character's base stat.</summary>
        public void SetBaseStat(Stat stat, int value) => baseStats[(int)stat] = value;

        /// <summary>The gear and affect modifier of a stat.</summary>
        public int StatModifier(Stat stat) => modStats[(int)stat];

        /// <summary>Stores the applied gear and affect modifier for one stat.</summary>
        public void SetStatModifier(Stat stat, int value) => modStats[(int)stat] = value;

        /// <summary>
        /// Base plus modifier, floored at <see cref="StatFloor"/> and capped at the
        /// given cap, which itself never exceeds <see cref="StatCeiling"/>.
        /// </summary>
        public int CurrentStat(Stat stat, int cap)
        {
            // A caller's cap above 25 is lowered, so no stat ever reads above 25.
            if (cap > StatCeiling)
            {
                cap = StatCeiling;
            }

            // For example base 18 and modifier -17 give 1, floored to 3; base 20 and modifier 8
            // under cap 25 give 25.
            int total = baseStats[(int)stat] + modStats[(int)stat];
            if (total < StatFloor)
            {
                return StatFloor;
            }

            return total <= cap ? total : cap;
        }

        /// <summary>The current stat under the cap the character's race, class and level allow.</summary>
        public int CurrentStat(Stat stat)
        {
            // The cap comes from race, class and level, so changing any of them can change the
            // stat without a recompute.
            return CurrentStat(stat, StatCaps.Effective(RaceName, ClassName, stat, IsNpc, Level));
        }

        /// <summary>
        /// The highest value a stat may be trained to.
        /// </summary>
        public int MaxTrainableStat(Stat stat) => StatCaps.Trainable(RaceName, ClassName, stat, IsNpc, Level);

        /// <summary>True while at least one hit point remains.</summary>
        public bool IsAlive => Health > 0;
        /// <summary>
        /// IsAlive and IsDead read different fields and can both be false or both be true.
        /// </summary>
        public bool IsDead => Position == SelroVan.Rules.Position.Dead;

        /// <summary>Clamps Health to [0, EffectiveMaxHealth], Mana to [0, EffectiveMaxMana],
        /// and Stamina to [0, MaxStamina].</summary>
        public void ClampPools()
        {
            // Clamps against the effective maxima, so losing a max health affect also trims
            // current health.
            Health = Clamp(Health, 0, EffectiveMaxHealth);
            Mana = Clamp(Mana, 0, EffectiveMaxMana);
            Stamina = Clamp(Stamina, 0, MaxStamina);
        }

        private static int Clamp(int value, int min, int max)
        {
            if (value < min)
            {
                return min;
            }

            // If max is below min the min wins, so a negative effective max still yields zero.
            return value <= max ? value : max;
        }

        /// <summary>Whether this character's position lets it act at all.</summary>
        public bool CanAct => Position >= SelroVan.Rules.Position.Sitting;

        /// <summary>
        /// What this character is affected by right now: the race's natural
        /// affects, its own affects, plus every bitvector an affect carries.
        /// Maintained by <see cref="RecomputeAffectCache"/>.
        /// </summary>
        public AffFlags AffectedBy { get; private set; }

        public DamageFlags Immune { get; private set; }

        public DamageFlags Resist { get; private set; }

        public DamageFlags Vulnerable { get; private set; }

        /// <summary>
        /// Re-pours the cached affect and resistance sets from the race and
        /// every bitvector a current affect carries.
        /// </summary>
        public void RecomputeAffectCache()
        {
            AffFlags everything = RaceAffects | SelfAffects;

            foreach (CharacterAffect affect in Affects)
            {
                // Every affect's bitvector is OR-ed in, so an affect leaves its state set until it
                // is removed and the cache rebuilt.
                everything |= (AffFlags)affect.Bitvector;
            }

            AffectedBy = everything;

            // The resistance sets come from the race alone.
            Immune = RaceImmune;
            Resist = RaceResist;
            Vulnerable = RaceVulnerable;
        }

        /// <summary>
        /// Whether this character is affected by the given state.
        /// </summary>
        public bool IsAffectedBy(AffFlags flag) => (AffectedBy & flag) != 0;

        /// <summary>Hit roll plus the applied modifier.</summary>
        public int EffectiveHitRoll => HitRoll + HitRollFromAffects;

        /// <summary>Damage roll plus the applied modifier.</summary>
        public int EffectiveDamRoll => DamRoll + DamRollFromAffects;

        /// <summary>Max hit points plus the applied modifier.</summary>
        public int EffectiveMaxHealth => MaxHealth + MaxHealthFromAffects;

        /// <summary>Max mana plus the applied modifier.</summary>
        public int EffectiveMaxMana => MaxMana + MaxManaFromAffects;

        /// <summary>
        /// Armour class in the given damage category plus the applied modifier.
        /// </summary>
        public int ArmourAt(ArmorCategory category)
        {
            // The affect modifier is shared across every damage category.
            return Armour[(int)category] + ArmourFromAffects;
        }

        public void SetArmourAt(ArmorCategory category, int value)
        {
            Armour[(int)category] = value;
        }

        /// <summary>Whether a disengage is in progress.</summary>
        public bool IsDisengaging => DisengageSeconds > 0f;

        // Social and channel state.

        /// <summary>The clan, an index into the clan table; <c>ClanTable.None</c> for none.</summary>
        public int Clan;

        /// <summary>Channel and tell settings.</summary>
        public CommFlags Comm;

        /// <summary>Names this character will not hear; null until the first ignore.</summary>
        public System.Collections.Generic.List<string> Ignored;

        /// <summary>Who a reply goes to: the last one to send this character a tell.</summary>
        public Character Reply;

        /// <summary>Whether a first <c>delete</c> is waiting to be confirmed.</summary>
        public bool ConfirmDelete;

        /// <summary>The constable rank: <c>Constables.None</c>, <c>Constable</c> or <c>Head</c>.</summary>
        public int Constable;

        /// <summary>The text others read on looking at this character.</summary>
        public string Description = "";

        // Followers, mounts and hunting.

        /// <summary>The character this one follows, if any.</summary>
        public Character Master;

        /// <summary>Whether this character is in a rider-and-mount pair.</summary>
        public bool Riding;

        /// <summary>The other half of the rider-and-mount pair: the mount of a rider, the rider of a mount.</summary>
        public Character MountPartner;

        /// <summary>The character a mob is hunting down, if any.</summary>
        public Character Hunting;

        /// <summary>The special procedure a mob runs, by name; null or empty for none.</summary>
        public string SpecFun;

        /// <summary>The character a mob program's commands are aimed at (<c>mob remember</c>).</summary>
        public Character MobProgTarget;

        /// <summary>Ticks until a mob program's delay trigger fires; -1 when none is set.</summary>
        public int MobProgDelay = -1;

        // Idling.

        /// <summary>Ticks since this player last did anything.</summary>
        public int IdleTicks;

        /// <summary>Whether idling has moved this player into the void.</summary>
        public bool InTheVoid;

        /// <summary>Where the player stood before the void took them.</summary>
        public float VoidX;

        /// <summary>See <see cref="VoidX"/>.</summary>
        public float VoidY;

        /// <summary>Whether the player's connection is gone while the character stays in the world.</summary>
        public bool LinkDead;

        /// <summary>The weather last felt, so only a change is told.</summary>
        public Precipitation WeatherFelt;

        /// <summary>
        /// The item vnum shown at each wear location in place of what is worn, one slot per
        /// location; null when the character shows its own equipment.
        /// </summary>
        public int[] WornAppearance;

        /// <summary>
        /// The item vnum this character appears to wear at a location: the copied appearance
        /// where one is set, otherwise the template of the item worn there; 0 for nothing.
        /// </summary>
        public int AppearanceVnumAt(WearLocation location)
        {
            if (location == SelroVan.Rules.WearLocation.None) return 0;
            if (WornAppearance != null && (int)location < WornAppearance.Length) return WornAppearance[(int)location];
            Item item = WornAt(location);
            return item?.Template != null ? item.Template.Vnum : 0;
        }
    }
}
