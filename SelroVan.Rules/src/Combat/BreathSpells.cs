/*
 * Implements the breath spells. Acid and lightning go through Breathe, which hits the single
 * target, lets an item effect act on the victim's carried gear, and halves damage on a saving
 * throw. Fire, frost and firestorm go through Cone, which strikes every character HarmedBy accepts
 * around the target and weakens damage for those not targeted. Gas breath is its own blast centred
 * on the breather. All text is routed through Line, so Act.Render fills in names for each reader.
 */
using SelroVan.Rules.Messaging;
using System.Collections.Generic;

namespace SelroVan.Rules.Combat;

public static class BreathSpells
{
    public const string AcidBreathSkill = "acid breath";

    public const string LightningBreathSkill = "lightning breath";

    public const string AcidAtRoom = "$n spits acid at $N.";

    public const string AcidAtVictim = "$n spits a stream of corrosive acid at you.";

    public const string AcidAtCaster = "You spit acid at $N.";

    public const string BoltAtRoom = "$n breathes a bolt of lightning at $N.";

    public const string BoltAtVictim = "$n breathes a bolt of lightning at you!";

    public const string BoltAtCaster = "You breathe a bolt of lightning at $N.";

    public const string FireAtRoom = "$n breathes forth a cone of fire.";

    public const string FireAtVictim = "$n breathes a cone of hot fire over you!";

    public const string FireAtCaster = "You breath forth a cone of fire.";

    public const string FrostAtRoom = "$n breathes out a freezing cone of frost!";

    public const string FrostAtVictim = "$n breathes a freezing cone of frost over you!";

    public const string FrostAtCaster = "You breath out a cone of frost.";

    public const string GasAtRoom = "$n breathes out a cloud of poisonous gas!";

    public const string GasAtCaster = "You breath out a cloud of poisonous gas.";

    public const string StormAtRoom = "$n calls forth hail of pure FIRE from the SKY!";

    public const string StormAtVictim = "$n's firestorm BURNS YOU TO A CRISP!";

    public const string StormAtCaster = "You conjure up a mighty FIRESTORM!";

    public static SkillEffectEntry AcidBreathEntry
    {
        get
        {
            return new SkillEffectEntry
            {
                Name = AcidBreathSkill,
                Effect = Acid,
            };
        }
    }

    public static SkillEffectEntry LightningBreathEntry
    {
        get
        {
            return new SkillEffectEntry
            {
                Name = LightningBreathSkill,
                Effect = Lightning,
            };
        }
    }

    /// <summary>
    /// Blends a roll scaled by the breather's current health with a level-based dice roll, and
    /// keeps the larger of two mixes; health below healthFloor counts as healthFloor. For acid at
    /// Health 100 (floor 12, divisors 11 and 6) the health roll is Range(10, 16). With that draw at
    /// 13 and a dice total of 170, the mixes are 13 + 17 = 30 and 170 + 1 = 171, so it returns 171.
    /// Neither divisor may be zero.
    /// </summary>
    public static int Damage(Character? breather, int level, int healthFloor, int lowDivisor, int highDivisor, int diceSize, IRandomSource? random)
    {
        if (breather == null || random == null)
        {
            return 0;
        }

        int basis = breather.Health > healthFloor ? breather.Health : healthFloor;

        int breath = random.Range((basis / lowDivisor) + 1, basis / highDivisor);

        int dice = random.Dice(level, diceSize);

        int twelfths = breath + (dice / 10);

        int tenths = dice + (breath / 10);

        return twelfths > tenths ? twelfths : tenths;
    }

    /// <summary>
    /// The lambda drops the round length and clock that GearEffect carries, since AcidOnCarrier
    /// takes only the first five values.
    /// </summary>
    private static SkillOutcome Acid(SkillAttempt attempt)
    {
        return Breathe(
            attempt,
            AcidBreathSkill,
            DamageClass.Acid,
            12,
            11,
            6,
            16,
            AcidAtRoom,
            AcidAtVictim,
            AcidAtCaster,
            (victim, level, damage, random, into, round, now) => ItemEffects.AcidOnCarrier(victim, level, damage, random, into));
    }

    /// <summary>
    /// ShockOnCarrier fits GearEffect directly, so it also receives the round length and current
    /// time.
    /// </summary>
    private static SkillOutcome Lightning(SkillAttempt attempt)
    {
        return Breathe(
            attempt,
            LightningBreathSkill,
            DamageClass.Lightning,
            10,
            9,
            5,
            20,
            BoltAtRoom,
            BoltAtVictim,
            BoltAtCaster,
            ItemEffects.ShockOnCarrier);
    }

    /// <summary>
    /// Single-target breath: lines go to the breather, the victim and each other nearby character,
    /// then one saving throw decides both the item effect and the hit. A save halves the level and
    /// quarters the damage passed to the gear effect, and halves the damage dealt; at basis 40 a
    /// saved victim takes 20 and the gear effect sees 10.
    /// </summary>
    private static SkillOutcome Breathe(
        SkillAttempt attempt,
        string name,
        DamageClass type,
        int healthFloor,
        int lowDivisor,
        int highDivisor,
        int diceSize,
        string roomLine,
        string victimLine,
        string casterLine,
        GearEffect gear)
    {
        SkillOutcome outcome = SkillOutcomes.New();

        Character? breather = attempt.User;

        Character? victim = attempt.Target;

        if (breather == null || victim == null || attempt.Random == null)
        {
            return outcome;
        }

        outcome.Succeeded = true;

        outcome.Messages.Add(Line(breather, casterLine, breather, victim));

        outcome.Messages.Add(Line(victim, victimLine, breather, victim));

        foreach (Character bystander in attempt.Nearby ?? Nobody)
        {
            if (bystander != null && !ReferenceEquals(bystander, breather) && !ReferenceEquals(bystander, victim))
            {
                outcome.Messages.Add(Line(bystander, roomLine, breather, victim));
            }
        }

        int basis = Damage(breather, attempt.Level, healthFloor, lowDivisor, highDivisor, diceSize, attempt.Random);

        bool saved = SavingThrows.Saves(attempt.Level, victim, type, attempt.Random);

        gear(
            victim,
            saved ? attempt.Level / 2 : attempt.Level,
            saved ? basis / 4 : basis,
            attempt.Random,
            outcome.Messages,
            attempt.RoundSeconds,
            attempt.Now);

        SkillOutcomes.Damage(ref outcome, breather, victim, name, saved ? basis / 2 : basis, type);

        return outcome;
    }

    /// <summary>
    /// Fire and frost pass nonzero divisors, so Cone uses Damage's health-and-dice formula for
    /// them. Their save offsets of 0 and -2 mean bystanders' saves are checked at attempt.Level -
    /// 2.
    /// </summary>
    public static SkillEffectEntry FireBreathEntry
    {
        get
        {
            return new SkillEffectEntry
            {
                Name =  "fire breath" ,
                Effect = attempt => Cone(
                    attempt,
                    "fire breath",
                    DamageClass.Fire,
                    10,
                    9,
                    5,
                    20,
                    0,
                    -2,
                    FireAtRoom,
                    FireAtVictim,
                    FireAtCaster,
                    (victim, level, damage, random, into) => ItemEffects.FireOnCarrier(victim, level, damage, random, into)),
            };
        }
    }

    public static SkillEffectEntry FrostBreathEntry
    {
        get
        {
            return new SkillEffectEntry
            {
                Name =  "frost breath" ,
                Effect = attempt => Cone(
                    attempt,
                    "frost breath",
                    DamageClass.Cold,
                    12,
                    11,
                    6,
                    16,
                    0,
                    -2,
                    FrostAtRoom,
                    FrostAtVictim,
                    FrostAtCaster,
                    (victim, level, damage, random, into) => ItemEffects.ColdOnCarrier(victim, level, damage, random, into)),
            };
        }
    }

    /// <summary>
    /// A lowDivisor of 0 makes Cone skip Damage and roll Dice(level, 19) alone, which also keeps
    /// Damage from dividing by zero. The save offsets are -1 for the victim and -4 for bystanders.
    /// </summary>
    public static SkillEffectEntry FirestormEntry
    {
        get
        {
            return new SkillEffectEntry
            {
                Name =  "firestorm" ,
                Effect = attempt => Cone(
                    attempt,
                    "firestorm",
                    DamageClass.Fire,
                    0,
                    0,
                    0,
                    19,
                    -1,
                    -4,
                    StormAtRoom,
                    StormAtVictim,
                    StormAtCaster,
                    (victim, level, damage, random, into) => ItemEffects.FireOnCarrier(victim, level, damage, random, into)),
            };
        }
    }

    public static SkillEffectEntry GasBreathEntry
    {
        get
        {
            return new SkillEffectEntry
            {
                Name =  "gas breath" ,
                Effect = GasBreath,
            };
        }
    }

    /// <summary>
    /// Area breath centred on the target: each character HarmedBy accepts takes damage, so the
    /// target itself is hit only if it is in Nearby and passes those filters. The breather and the
    /// target get their own lines, each other caught character gets the room line, and onlookers
    /// outside the blast get nothing.
    /// </summary>
    private static SkillOutcome Cone(
        SkillAttempt attempt,
        string name,
        DamageClass type,
        int healthFloor,
        int lowDivisor,
        int highDivisor,
        int diceSize,
        int victimSave,
        int bystanderSave,
        string roomLine,
        string victimLine,
        string casterLine,
        CarrierEffect gear)
    {
        SkillOutcome outcome = SkillOutcomes.New();

        Character? breather = attempt.User;

        Character? victim = attempt.Target;

        if (breather == null || victim == null || attempt.Random == null)
        {
            return outcome;
        }

        outcome.Succeeded = true;

        outcome.Messages.Add(Line(breather, casterLine, breather, victim));

        outcome.Messages.Add(Line(victim, victimLine, breather, victim));

        int basis = lowDivisor == 0
            ? attempt.Random.Dice(attempt.Level, diceSize)
            : Damage(breather, attempt.Level, healthFloor, lowDivisor, highDivisor, diceSize, attempt.Random);

        Character? centre = AreaEffect.CentreOf(breather, victim);

        outcome.Blast = AreaEffect.BlastAt(centre);

        int total = 0;
        bool dead = false;

        foreach (Character caught in AreaEffect.HarmedBy(breather, centre, attempt.Nearby))
        {
            bool targeted = ReferenceEquals(caught, victim);

            if (!targeted)
            {
                outcome.Messages.Add(Line(caught, roomLine, breather, victim));
            }

            int save = targeted ? victimSave : bystanderSave;

            bool saved = SavingThrows.Saves(attempt.Level + save, caught, type, attempt.Random);

            // Damage by role: the target takes basis, or half on a save; others take half, or a
            // quarter on a save. With basis 80, a bystander who saves takes 20, and the gear
            // effect below gets half of that, 10.
            int harm = targeted ? saved ? basis / 2 : basis : saved ? basis / 4 : basis / 2;

            // The item-effect level follows the same ladder: full or half for the target, half or
            // quarter for others.
            int level = targeted ? saved ? attempt.Level / 2 : attempt.Level : saved ? attempt.Level / 4 : attempt.Level / 2;

            gear(caught, level, harm / 2, attempt.Random, outcome.Messages);

            SkillOutcomes.Damage(ref outcome, breather, caught, name, harm, type);

            // Each call's Damage and Killed are gathered here, then written back after the loop as
            // the blast's totals.
            total += outcome.Damage;
            dead |= outcome.Killed;
        }

        outcome.Damage = total;
        outcome.Killed = dead;

        return outcome;
    }

    /// <summary>
    /// A blast centred on the breather that needs no target; each character HarmedBy accepts sees
    /// the gas line and makes a poison save. Damage mixes a Range((basis / 15) + 1, 8) roll with
    /// Dice(level, 12) the same way Damage does, with a health floor of 16.
    /// </summary>
    private static SkillOutcome GasBreath(SkillAttempt attempt)
    {
        SkillOutcome outcome = SkillOutcomes.New();

        Character? breather = attempt.User;

        if (breather == null || attempt.Random == null)
        {
            return outcome;
        }

        outcome.Succeeded = true;

        outcome.Messages.Add(Line(breather, GasAtCaster, breather, null));

        int basis = breather.Health > 16 ? breather.Health : 16;

        int breath = attempt.Random.Range((basis / 15) + 1, 8);

        int dice = attempt.Random.Dice(attempt.Level, 12);

        int fromBreath = breath + (dice / 10);

        int fromDice = dice + (breath / 10);

        int damage = fromBreath > fromDice ? fromBreath : fromDice;

        outcome.Blast = AreaEffect.BlastAt(breather);

        int total = 0;

        bool dead = false;

        foreach (Character caught in AreaEffect.HarmedBy(breather, breather, attempt.Nearby))
        {
            outcome.Messages.Add(Line(caught, GasAtRoom, breather, null));

            bool saved = SavingThrows.Saves(attempt.Level, caught, DamageClass.Poison, attempt.Random);

            // A save halves the damage dealt, and passes half the level and a quarter of the
            // damage to the poison effect on carried items.
            int harm = saved ? damage / 2 : damage;

            ItemEffects.PoisonOnCarrier(caught, saved ? attempt.Level / 2 : attempt.Level, saved ? damage / 4 : damage, attempt.Random, outcome.Messages);

            SkillOutcomes.Damage(ref outcome, breather, caught, "gas breath", harm, DamageClass.Poison);

            total += outcome.Damage;
            dead |= outcome.Killed;
        }

        outcome.Damage = total;
        outcome.Killed = dead;

        return outcome;
    }

    /// <summary>
    /// Renders the format separately for each reader, passing breather, victim and reader to
    /// Act.Render.
    /// </summary>
    private static AddressedMessage Line(Character? reader, string format, Character? caster, Character? victim)
    {
        return new AddressedMessage(reader, GameMessage.System(Act.Render(format, caster, victim, reader)));
    }

    /// <summary>
    /// Item effects without timing, used by Cone.
    /// </summary>
    private delegate void CarrierEffect(Character? victim, int level, int damage, IRandomSource? random, List<AddressedMessage> into);

    /// <summary>
    /// Item effects that also take the round length and current time, used by Breathe.
    /// </summary>
    private delegate void GearEffect(Character? victim, int level, int damage, IRandomSource? random, List<AddressedMessage> into, float roundSeconds, float now);

    /// <summary>
    /// Iterated in place of a null Nearby list, so Breathe's message loop runs zero times.
    /// </summary>
    private static readonly Character[] Nobody = new Character[0];
}
