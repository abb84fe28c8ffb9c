/*
 * Defines the vnums and catalog templates of the school starter gear: weapons, armour, a key, a
 * diploma and a banner. RegisterAll builds each template with the Weapon or Armour helper or
 * inline, adds stat modifiers with WithModifier and passes it to ItemCatalog.Register. Unlike the
 * coin and light registrars it does no lookup first, so the effect of a repeat call depends on how
 * ItemCatalog.Register handles a vnum it already holds. Outfit reads these constants to issue
 * gear.
 */
using SelroVan.Rules.Flags;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Items
{
    public static class SchoolItems
    {
        /// <summary>
        /// The vnums are not contiguous by group: Spear sits at 3717, after Banner, and Staff
        /// through Glaive continue from there.
        /// </summary>
        public const int Mace = 3700;
        public const int Dagger = 3701;
        public const int Sword = 3702;
        public const int Spear = 3717;
        public const int Staff = 3718;
        public const int Axe = 3719;
        public const int Flail = 3720;
        public const int Whip = 3721;
        public const int Glaive = 3722;

        public const int Vest = 3703;
        public const int Shield = 3704;
        public const int Cloak = 3705;
        public const int Helmet = 3706;
        public const int Leggings = 3707;
        public const int Boots = 3708;
        public const int Gloves = 3709;
        public const int Sleeves = 3710;
        public const int Cape = 3711;
        public const int Belt = 3712;
        public const int Bracer = 3713;

        public const int Key = 3714;
        public const int Diploma = 3715;
        public const int Banner = 3716;

        public static void RegisterAll()
        {
            // Every weapon gets a roll bonus: most get +1 hitroll, the whip gets +2 hitroll, the
            // flail and glaive get +1 damroll only, and the staff gets +1 damroll with +2 hitroll.
            Register(Weapon(Mace, "a sub issue mace", "mace sub merc",
                WeaponClass.Mace, DamageClass.Bash, level: 1, weight: 60, cost: 250)
                .WithModifier(ApplyLocation.HitRoll, 1));

            // The dagger is the only weapon at level 0; every other weapon is level 1.
            Register(Weapon(Dagger, "a sub issue dagger", "dagger sub merc",
                WeaponClass.Dagger, DamageClass.Pierce, level: 0, weight: 10, cost: 210)
                .WithModifier(ApplyLocation.HitRoll, 1));

            // Outfit issues the sword as its fallback when the requested weapon name is unknown.
            Register(Weapon(Sword, "a sub issue sword", "sword sub merc",
                WeaponClass.Sword, DamageClass.Slash, level: 1, weight: 30, cost: 360)
                .WithModifier(ApplyLocation.HitRoll, 1));

            Register(Weapon(Spear, "a sub issue spear", "spear sub merc",
                WeaponClass.Spear, DamageClass.Pierce, level: 1, weight: 50, cost: 111)
                .WithModifier(ApplyLocation.HitRoll, 1));

            // The staff and glaive are the two-handed weapons, so Outfit.Equip issues no shield
            // alongside them.
            Register(Weapon(Staff, "a sub issue staff", "staff sub merc",
                WeaponClass.Spear, DamageClass.Bash, level: 1, weight: 40, cost: 290,
                twoHanded: true)
                .WithModifier(ApplyLocation.DamRoll, 1)
                .WithModifier(ApplyLocation.HitRoll, 2));

            Register(Weapon(Axe, "a sub issue axe", "axe sub merc",
                WeaponClass.Axe, DamageClass.Slash, level: 1, weight: 50, cost: 350)
                .WithModifier(ApplyLocation.HitRoll, 1));

            Register(Weapon(Flail, "a sub issue flail", "flail sub merc",
                WeaponClass.Flail, DamageClass.Bash, level: 1, weight: 50, cost: 310)
                .WithModifier(ApplyLocation.DamRoll, 1));

            Register(Weapon(Whip, "a sub issue whip", "whip sub merc",
                WeaponClass.Whip, DamageClass.Slash, level: 1, weight: 20, cost: 330)
                .WithModifier(ApplyLocation.HitRoll, 2));

            Register(Weapon(Glaive, "a sub issue glaive", "glaive sub merc",
                WeaponClass.Polearm, DamageClass.Slash, level: 1, weight: 80,
                cost: 183, twoHanded: true)
                .WithModifier(ApplyLocation.DamRoll, 1));

            // All armour pieces share the Armour helper; the vest and shield are the two that
            // Outfit issues.
            Register(Armour(Vest, "a sub issue vest", "vest sub merc",
                WearFlags.Body, weight: 50, cost: 144));

            Register(Armour(Shield, "a sub issue shield", "shield sub merc",
                WearFlags.Shield, weight: 30, cost: 108));

            Register(Armour(Cloak, "a sub issue cloak", "cloak sub merc",
                WearFlags.Neck, weight: 40, cost: 72));

            Register(Armour(Helmet, "a sub issue helmet", "helmet sub merc",
                WearFlags.Head, weight: 30, cost: 72));

            Register(Armour(Leggings, "a pair of sub issue leggings",
                "leggings sub merc", WearFlags.Legs, weight: 30, cost: 72));

            Register(Armour(Boots, "a pair of sub issue boots",
                "boots sub merc", WearFlags.Feet, weight: 30, cost: 72));

            Register(Armour(Gloves, "a pair of sub issue gloves",
                "gloves sub merc", WearFlags.Hands, weight: 10, cost: 72));

            Register(Armour(Sleeves, "a pair of sub issue sleeves",
                "sleeves sub merc", WearFlags.Arms, weight: 20, cost: 72));

            Register(Armour(Cape, "a sub issue cape", "cape sub merc",
                WearFlags.About, weight: 20, cost: 72));

            Register(Armour(Belt, "a sub issue belt", "belt sub merc",
                WearFlags.Waist, weight: 10, cost: 72));

            // The bracer passes a pierce value of 0, where every other armour piece keeps the
            // default of 1.
            Register(Armour(Bracer, "a sub issue bracer", "bracer sub merc",
                WearFlags.Wrist, weight: 10, cost: 48, pierce: 0));

            // The key is flagged RotDeath and costs nothing.
            Register(new ItemTemplate
            {
                Vnum = Key,
                Name = "a key",
                ShortDescription = "a key",
                Type = ItemType.Key,
                ExtraFlags = ItemExtraFlags.RotDeath,
                WearFlags = WearFlags.Take,
                Weight = 10,
                Cost = 0
            });

            // The diploma can be held and grants +1 constitution and +1 wisdom through its
            // modifiers.
            Register(new ItemTemplate
            {
                Vnum = Diploma,
                Name = "a mud school diploma",
                ShortDescription = "a mud school diploma",
                Type = ItemType.Treasure,
                WearFlags = WearFlags.Take | WearFlags.Hold,
                ExtraFlags = ItemExtraFlags.Magic | ItemExtraFlags.MeltDrop,
                Weight = 10,
                Cost = 1140
            }
            .WithModifier(ApplyLocation.Constitution, 1)
            .WithModifier(ApplyLocation.Wisdom, 1));

            // The banner is typed as a light, and Outfit places it in the light slot, but it sets
            // no LightHours, so Light.IsLit judges it by whatever default ItemTemplate gives that
            // field. It lowers saves and AC by 1 each.
            Register(new ItemTemplate
            {
                Vnum = Banner,
                Name = "a war banner",
                ShortDescription = "a war banner",
                Type = ItemType.Light,
                WearFlags = WearFlags.Take,
                ExtraFlags = ItemExtraFlags.Glow | ItemExtraFlags.Magic,
                Weight = 20,
                Cost = 380
            }
            .WithModifier(ApplyLocation.Saves, -1)
            .WithModifier(ApplyLocation.Ac, -1));
        }

        private static void Register(ItemTemplate template)
        {
            ItemCatalog.Register(template);
        }

        /// <summary>
        /// Every weapon gets 4d8 damage dice, the MeltDrop flag and take-and-wield wear flags, and
        /// its name doubles as the short description.
        /// </summary>
        private static ItemTemplate Weapon(
            int vnum,
            string name,
            string keywords,
            WeaponClass weaponClass,
            DamageClass damage,
            int level,
            int weight,
            long cost,
            bool twoHanded = false)
        {
            return new ItemTemplate
            {
                Vnum = vnum,
                Name = name,
                ShortDescription = name,
                Type = ItemType.Weapon,
                WearFlags = WearFlags.Take | WearFlags.Wield,
                ExtraFlags = ItemExtraFlags.MeltDrop,
                WeaponClass = weaponClass,
                DiceNumber = 4,
                DiceSize = 8,
                DamageType = damage,
                WeaponFlags = twoHanded ? WeaponType.TwoHands : 0,
                Level = level,
                Weight = weight,
                Cost = cost
            };
        }

        /// <summary>
        /// Builds an armour template that can be taken and worn in the single slot given, at level
        /// 0 and flagged MeltDrop; WithArmour receives pierce first, then 1, 1 and 0.
        /// </summary>
        private static ItemTemplate Armour(
            int vnum,
            string name,
            string keywords,
            WearFlags slot,
            int weight,
            long cost,
            int pierce = 1)
        {
            return new ItemTemplate
            {
                Vnum = vnum,
                Name = name,
                ShortDescription = name,
                Type = ItemType.Armor,
                WearFlags = WearFlags.Take | slot,
                ExtraFlags = ItemExtraFlags.MeltDrop,
                Level = 0,
                Weight = weight,
                Cost = cost
            }
            .WithArmour(pierce, 1, 1, 0);
        }
    }
}
