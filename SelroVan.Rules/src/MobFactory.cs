namespace SelroVan.Rules
{
    using SelroVan.Rules.Combat;
    using SelroVan.Rules.Flags;
    using SelroVan.Rules.Tables;

    /// <summary>
    /// Turns a template into a mobile. Kept pure so the numbers are testable
    /// without a world.
    ///
    /// Every base stat starts at 11 plus a quarter of the level, capped at 25,
    /// then the mob's roles and size shift some of them. Max health and mana are
    /// rolled from the template's dice, the armour comes from the template, and
    /// a natural weapon is built from its damage dice.
    /// </summary>
    public static class MobFactory
    {
        public static int BaseStatFor(int level)
        {
            // Integer division: level 9 gives 11 + 2 = 13, and level 56 gives 25, the cap.
            int stat = 11 + level / 4;
            return stat > 25 ? 25 : stat;
        }

        public static Character Create(MobTemplate template, IRandomSource random)
        {
            if (template == null) throw new System.ArgumentNullException(nameof(template));
            if (random == null) throw new System.ArgumentNullException(nameof(random));

            // The lookup's result is ignored; an unknown race leaves raceInfo at its default, so
            // the template's own flags stand alone.
            RaceTable.TryGet(template.Race, out RaceInfo raceInfo);

            var mob = new Character
            {
                IsNpc = true,
                Name = template.ShortDescription,
                Level = template.Level,
                Alignment = template.Alignment,
                ActFlags = template.Act | raceInfo.Act,
                OffenceFlags = template.Off | raceInfo.Offence,
                RaceImmune = template.Immune | raceInfo.Immune,
                RaceResist = template.Resist | raceInfo.Resist,
                RaceVulnerable = template.Vulnerable | raceInfo.Vulnerable,
                RaceAffects = template.AffectedBy | raceInfo.Affects,
                RaceName = template.Race,
                MobVnum = template.Vnum,
                MobGroup = template.Group,
                Size = template.Size,
                Position = template.StartPosition,
                DefaultPosition = template.DefaultPosition,
                HitRoll = template.HitRoll,
                DamRoll = template.Damage.Bonus,
            };

            // A sex of Either rolls female or male; anything else is used as given.
            mob.Sex = template.Sex == Sex.Either ? (Sex)random.Range(1, 2) : template.Sex;
            // Kept apart from Sex so the rolled sex can be restored after anything that changes
            // it.
            mob.OriginalSex = mob.Sex;

            // Pools start full at the rolled maximum: 2d8+10 gives 12 to 26.
            mob.MaxHealth = template.Hit.Roll(random);
            mob.Health = mob.MaxHealth;
            mob.MaxMana = template.Mana.Roll(random);
            mob.Mana = mob.MaxMana;
            // Wealth is in copper and is split into gold and silver, a hundred to
            // the gold: 744 becomes 7 gold 44 silver.
            mob.Gold = template.Wealth / 100;
            // Remainder after the gold: 744 - 7 * 100 = 44 silver.
            mob.Silver = template.Wealth - mob.Gold * 100;

            mob.MainHand = BuildNaturalWeapon(template, random);

            // Stats come after the natural weapon and before armour; the affect cache is rebuilt
            // last so it sees everything set.
            ApplyDerivedStats(mob, template);
            ApplyArmour(mob, template);
            mob.RecomputeAffectCache();
            return mob;
        }

        /// <summary>
        /// Fills a freshly placed mobile's health, mana and stamina to their maxima.
        /// </summary>
        public static void FillPools(Character mob)
        {
            if (mob == null) return;
            // Uses the effective maxima, so affects and equipment are counted, unlike Create's raw
            // rolls.
            mob.Health = mob.EffectiveMaxHealth;
            mob.Mana = mob.EffectiveMaxMana;
            mob.Stamina = mob.MaxStamina;
        }

        private static void ApplyDerivedStats(Character mob, MobTemplate template)
        {
            int baseStat = BaseStatFor(mob.Level);
            // Every stat is reset to the base first, so the role adjustments below add to a known
            // value.
            foreach (Stat stat in System.Enum.GetValues(typeof(Stat)))
                mob.SetBaseStat(stat, baseStat);

            // Role flags stack: a Warrior-Mage gets both sets, Strength +3 - 1.
            if (template.Act.HasFlag(ActFlags.Warrior)) { Adjust(mob, Stat.Strength, 3); Adjust(mob, Stat.Intelligence, -1); Adjust(mob, Stat.Constitution, 2); }
            if (template.Act.HasFlag(ActFlags.Thief))   { Adjust(mob, Stat.Dexterity, 3); Adjust(mob, Stat.Intelligence, 1); Adjust(mob, Stat.Wisdom, -1); }
            if (template.Act.HasFlag(ActFlags.Cleric))  { Adjust(mob, Stat.Wisdom, 3);    Adjust(mob, Stat.Dexterity, -1); Adjust(mob, Stat.Strength, 1); }
            if (template.Act.HasFlag(ActFlags.Mage))    { Adjust(mob, Stat.Intelligence, 3); Adjust(mob, Stat.Strength, -1);   Adjust(mob, Stat.Dexterity, 1); }
            if (template.Off.HasFlag(OffFlags.Fast))    { Adjust(mob, Stat.Dexterity, 2); }

            // Assumes Medium is enum value 2, so a size two above medium gives +2 Strength and +1
            // Constitution.
            int sizeAdjustment = (int)template.Size - 2;    // sizes around medium shift strength
            Adjust(mob, Stat.Strength, sizeAdjustment);
            // Integer division truncates toward zero: -1 / 2 gives 0, so only a shift of two or
            // more changes Constitution.
            Adjust(mob, Stat.Constitution, sizeAdjustment / 2);
        }

        private static void Adjust(Character mob, Stat stat, int delta)
            => mob.SetBaseStat(stat, mob.BaseStat(stat) + delta);

        /// <summary>
        /// Copies the template's armour row onto the mob's pierce, bash, slash and
        /// exotic armour, as far as the row goes.
        /// </summary>
        private static void ApplyArmour(Character mob, MobTemplate template)
        {
            ArmorCategory[] categories =
                { ArmorCategory.Pierce, ArmorCategory.Bash, ArmorCategory.Slash, ArmorCategory.Exotic };
            // Stops at the shorter of the two, so a short or empty armour row leaves the remaining
            // categories untouched.
            for (int i = 0; i < categories.Length && i < template.ArmourClass.Length; i++)
                mob.SetArmourAt(categories[i], template.ArmourClass[i]);
        }

        /// <summary>
        /// What a mob with no equipped weapon swings, shaped by its dice.
        /// </summary>
        private static WeaponProfile BuildNaturalWeapon(MobTemplate template, IRandomSource random)
        {
            // A template with no attack type gets a hit, a punch or a blast at random.
            int damageTypeIndex = template.DamageTypeIndex;
            // Index 0 means no attack type was set and is rerolled; any other index is used as
            // given.
            if (damageTypeIndex == 0)
                damageTypeIndex = random.Range(1, 3) switch
                {
                    1 => 3,     // hit
                    2 => 7,     // punch
                    _ => 11,    // blast
                };

            // The dice face count is stored in the field named Type.
            return new WeaponProfile
            {
                DiceNumber = template.Damage.Number,
                DiceSize = template.Damage.Type,
                DamageType = AttackTable.Get(damageTypeIndex).damageClass,
                Level = template.Level,
                SkillName = "hand to hand",
                IsNaturalAttack = true,
            };
        }
    }
}
