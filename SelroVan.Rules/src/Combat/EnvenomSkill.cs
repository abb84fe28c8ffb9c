using SelroVan.Rules.Flags;
using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Progression;

namespace SelroVan.Rules.Combat;

/// <summary>
/// The <c>envenom</c> skill — poisons a carried meal, drink or edged weapon.
/// </summary>
public static class EnvenomSkill
{
    public const string SkillName = "envenom";

    /// <summary>Improvement difficulty on a meal.</summary>
    public const int FoodDifficulty = 4;

    /// <summary>Improvement difficulty on a blade.</summary>
    public const int WeaponDifficulty = 3;

    public const string EnvenomWhat = "Envenom what item?";
    public const string NotCarried = "You don't have that item.";
    public const string YouWouldPoisonYourself = "Are you crazy? You'd poison yourself!";

    /// <summary>The meal failure line.</summary>
    public const string FailToPoison = "You fail to poison {0}.";

    /// <summary>The success line for a meal.</summary>
    public const string TreatWithPoison = "You treat {0} with deadly poison.";

    /// <summary>The refusal for a weapon that cannot take venom.</summary>
    public const string CannotSeemTo = "You can't seem to envenom {0}.";

    /// <summary>The refusal for a blunt weapon.</summary>
    public const string OnlyEdged = "You can only envenom edged weapons.";

    public const string AlreadyEnvenomed = "{0} is already envenomed.";

    /// <summary>The weapon failure line.</summary>
    public const string FailToEnvenom = "You fail to envenom {0}.";

    /// <summary>The weapon success line.</summary>
    public const string CoatWithVenom = "You coat {0} with venom.";

    /// <summary>The refusal for an item of any other kind.</summary>
    public const string CannotPoisonThat = "You can't poison {0}.";

    /// <summary>
    /// The weapon flags that refuse venom.
    /// </summary>
    public const WeaponType RefusedBy = WeaponType.Flaming | WeaponType.Frost | WeaponType.Vampiric
                                      | WeaponType.Sharp   | WeaponType.Vorpal  | WeaponType.Shocking;

    public static SkillEffectEntry Entry => new SkillEffectEntry
    {
        Name = SkillName,
        Effect = Envenom,
        NotLearnedMessage = YouWouldPoisonYourself,
    };

    /// <summary>
    /// The poison duration a successful weapon envenoming applies.
    /// </summary>
    public static int DurationFor(int level, int percent)
    {
        // A negative roll counts as zero, so neither value drops below zero for a non-negative
        // level.
        if (percent < 0) percent = 0;
        // Integer halving comes first: level 31 with a roll of 50 gives 15 × 50 / 100 = 7 ticks.
        return (level / 2) * percent / 100;
    }

    public static int LevelFor(int level, int percent)
    {
        if (percent < 0) percent = 0;
        // Level 31 with a roll of 50 gives 1550 / 100 = 15.
        return (level * percent) / 100;
    }

    /// <summary>
    /// Whether the user has the item in inventory or wears it.
    /// </summary>
    public static bool Carrying(Character user, Item item)
    {
        if (user == null || item == null) return false;

        if (user.Inventory.Contains(item)) return true;

        // A worn item counts only if the slot it names holds this very item on this user.
        return item.IsWorn && ReferenceEquals(user.WornAt(item.WornAt), item);
    }

    /// <summary>
    /// Whether a weapon can take venom: not refused by its weapon flags, not blessed or
    /// burn-proof, and not a bashing weapon.
    /// </summary>
    public static bool IsEnvenomable(Item item)
    {
        if (item?.Template == null || item.Type != ItemType.Weapon) return false;

        if ((item.Template.WeaponFlags & RefusedBy) != 0) return false;

        if ((item.EffectiveExtraFlags & ItemExtraFlags.Bless) != 0) return false;
        if ((item.EffectiveExtraFlags & ItemExtraFlags.BurnProof) != 0) return false;

        return item.Template.DamageType != DamageClass.Bash;
    }

    private static SkillOutcome Envenom(SkillAttempt attempt)
    {
        SkillOutcome outcome = SkillOutcomes.New();
        Character user = attempt.User;
        Item item = attempt.TargetItem;

        if (user == null || attempt.Random == null) return outcome;

        if (item == null)
        {
            outcome.Messages.Add(To(user, EnvenomWhat));
            return outcome;
        }

        if (!Carrying(user, item))
        {
            outcome.Messages.Add(To(user, NotCarried));
            return outcome;
        }

        // Weapons come here even when not edged; the blade path makes that refusal itself.
        switch (item.Type)
        {
            case ItemType.DrinkContainer:
            case ItemType.Food:
                return Meal(attempt, user, item, outcome);

            case ItemType.Weapon:
                return Blade(attempt, user, item, outcome);

            default:
                outcome.Messages.Add(To(user, Say(CannotPoisonThat, item)));
                return outcome;
        }
    }

    private static SkillOutcome Meal(SkillAttempt attempt, Character user, Item item, SkillOutcome outcome)
    {
        // Blessed or burn-proof meals fail without a roll and without any skill gain.
        if ((item.EffectiveExtraFlags & ItemExtraFlags.Bless) != 0
         || (item.EffectiveExtraFlags & ItemExtraFlags.BurnProof) != 0)
        {
            outcome.Messages.Add(To(user, Say(FailToPoison, item)));
            return outcome;
        }

        // Read before the roll, so a meal already poisoned still reports success but gives no
        // improvement either way.
        bool fresh = !item.Poisoned;

        if (attempt.Random.Percent() < SkillLookup.Of(user, SkillName))
        {
            outcome.Messages.Add(To(user, Say(TreatWithPoison, item)));

            if (fresh)
            {
                item.Poisoned = true;
                Improve(outcome, user, true, FoodDifficulty, attempt.Random);
            }

            outcome.Succeeded = true;
            return outcome;
        }

        // The skill only improves on a meal that was not already poisoned.
        outcome.Messages.Add(To(user, Say(FailToPoison, item)));

        if (fresh)
        {
            Improve(outcome, user, false, FoodDifficulty, attempt.Random);
        }

        return outcome;
    }

    private static SkillOutcome Blade(SkillAttempt attempt, Character user, Item item, SkillOutcome outcome)
    {
        // The three refusals alike charge nothing.
        if ((item.Template.WeaponFlags & RefusedBy) != 0
         || (item.EffectiveExtraFlags & ItemExtraFlags.Bless) != 0
         || (item.EffectiveExtraFlags & ItemExtraFlags.BurnProof) != 0)
        {
            outcome.Messages.Add(To(user, Say(CannotSeemTo, item)));
            return outcome;
        }

        if (item.Template.DamageType == DamageClass.Bash)
        {
            outcome.Messages.Add(To(user, OnlyEdged));
            return outcome;
        }

        // A weapon already poisoned, by a cast or from its template, is not poisoned again.
        if (item.PoisonTicks > 0 || (item.Template.WeaponFlags & WeaponType.Poison) != 0)
        {
            outcome.Messages.Add(To(user, Say(AlreadyEnvenomed, item)));
            return outcome;
        }

        // The same roll that passes the skill check sets the strength, so lower successful rolls
        // give weaker, shorter venom.
        int roll = attempt.Random.Percent();

        // A roll equal to the skill fails, so a skill of zero never succeeds.
        if (roll >= SkillLookup.Of(user, SkillName))
        {
            outcome.Messages.Add(To(user, Say(FailToEnvenom, item)));
            Improve(outcome, user, false, WeaponDifficulty, attempt.Random);
            return outcome;
        }

        item.PoisonTicks = DurationFor(attempt.Level, roll);
        item.PoisonLevel = LevelFor(attempt.Level, roll);

        outcome.Messages.Add(To(user, Say(CoatWithVenom, item)));
        Improve(outcome, user, true, WeaponDifficulty, attempt.Random);
        outcome.Succeeded = true;

        return outcome;
    }

    private static void Improve(SkillOutcome outcome, Character user, bool success, int difficulty, IRandomSource random)
    {
        SkillGain gain = SkillImprovement.Improve(user, SkillName, success, difficulty, random);
        if (gain.Improved)
        {
            outcome.Learned.Add(new SkillLearned { Who = user, SkillName = SkillName, Gain = gain });
        }
    }

    private static string Say(string format, Item item)
    {
        return string.Format(format, item.ShortDescription);
    }

    /// <remarks>
    /// Every reply here lands on the user alone.
    /// </remarks>
    private static AddressedMessage To(Character who, string line)
    {
        return new AddressedMessage(who, GameMessage.System(line));
    }
}
