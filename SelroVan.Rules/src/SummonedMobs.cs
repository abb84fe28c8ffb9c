using SelroVan.Rules.Flags;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules;

/// <summary>
/// The mob templates the summoning spells call into being — each one a prototype
/// the mobile catalog holds.
/// </summary>
public static class SummonedMobs
{
    /// <summary>Vnum 5 — the ghast, born undead.</summary>
    public const int ZombieVnum = 5;

    /// <summary>The servant's vnum.</summary>
    public const int ServantVnum = 20180;

    /// <summary>The guardian's vnum.</summary>
    public const int GuardianVnum = 20181;

    /// <summary>The decoy's vnum.</summary>
    public const int DecoyVnum = 20182;

    /// <summary>The chair's vnum.</summary>
    public const int ChairVnum = 20185;

    /// <summary>The landstrider's vnum.</summary>
    public const int LandstriderVnum = 20183;

    /// <summary>The steed's vnum.</summary>
    public const int SteedVnum = 20186;

    /// <summary>The line a necromancy summoning speaks into its room.</summary>
    public const string ZombieGreeting = "Death is only the beginning?";

    /// <summary>
    /// Register every template this module knows, once; a second call finds the
    /// first entry and does nothing.
    /// </summary>
    public static void RegisterAll()
    {
        // Keyed on the ghast's vnum alone: if that vnum already exists, nothing in this method is
        // registered again.
        if (MobCatalog.TryGet(ZombieVnum, out _))
            return;

        MobTemplate zombie = new MobTemplate();
        zombie.Vnum = ZombieVnum;
        zombie.Name = "ghast";
        zombie.ShortDescription = "a ghast";
        zombie.LongDescription = "A ghast looks for its next piece of living flesh.";
        zombie.Race = "human";
        zombie.Act = ActFlags.IsNpc | ActFlags.Undead;
        zombie.AffectedBy = AffFlags.Infrared | AffFlags.Curse | AffFlags.DarkVision
            | AffFlags.Regeneration;
        zombie.Off = OffFlags.Fast;
        zombie.Immune = DamageFlags.Acid | DamageFlags.Poison | DamageFlags.Negative
            | DamageFlags.Holy | DamageFlags.Energy | DamageFlags.Mental;
        zombie.Resist = DamageFlags.None;
        zombie.Vulnerable = DamageFlags.Fire | DamageFlags.Holy | DamageFlags.Silver;
        zombie.Alignment = -1000;
        zombie.Level = 1;
        zombie.HitRoll = 1;
        // Zero dice for hit points, mana and damage; the values the template holds are only what
        // this method sets.
        zombie.Hit = new DiceRoll(0, 0, 0);
        zombie.Mana = new DiceRoll(0, 0, 0);
        zombie.Damage = new DiceRoll(0, 0, 0);
        zombie.DamageTypeIndex = AttackTable.IndexOf("none");
        // Four armour-class slots, all zero.
        zombie.ArmourClass = new int[4];
        zombie.StartPosition = Position.Standing;
        zombie.DefaultPosition = Position.Standing;
        zombie.Sex = Sex.None;
        zombie.Wealth = 0;
        // No form or part flags, so Anatomy reports none for this mob.
        zombie.Form = FormFlags.None;
        zombie.Parts = PartFlags.None;
        zombie.Size = Size.Medium;
        zombie.Material = "unknown";

        MobCatalog.Register(zombie);
    }
}
