using SelroVan.Rules.Combat;
using SelroVan.Rules.Flags;

namespace SelroVan.Rules;

/// <summary>
/// The weather's effects on play: travel multipliers, the travel lines, damage
/// alterations, and the lines for tracking, looking and resting refused.
/// </summary>
public static class WeatherEffects
{
    public const string RainSlows = "The rain slows your travel.";
    public const string SnowSlows = "The snow makes travel difficult.";
    public const string BlizzardSlows = "The blizzard is nearly impossible to travel in!";
    public const string BlizzardLook = "You're caught in a blizzard... You can't see anything.";
    public const string BlizzardExits = "You can't see anything in the blizzard.";
    public const string BlizzardScan = "Your in a blizzard you can't see!";
    public const string WeatherLimitsScan = "The weather has limited how far you can see.";
    public const string NoTracksInRain = "You can't see any useful tracks while its raining.";
    public const string NoTracksInSnow = "It is snowing heavily enough that the tracks are impossible to follow.";
    public const string NoRestInBlizzard = "You can't rest in a BLIZZARD! Find shelter!";
    public const string NoSleepInBlizzard = "You can't sleep in a BLIZZARD! Find shelter!";
    public const string NoSleepInSnow = "You can't sleep while its snowing!  You could freeze to death.";
    public const string ColdSharper = "Because of the snow your cold attack is more effective.";
    public const string FireDoused = "The heavy rain extinguishes some of your fire attack.";
    public const string LightningAmplified = "Your lightning attack is amplified by the wet conditions.";

    /// <summary>What is falling on the character, or <see cref="Precipitation.None"/> for anyone not outside.</summary>
    public static Precipitation Outdoors(Character? character)
    {
        if (character is null || !Darkness.IsOutside(Sightlines.RoomOf(character)))
            return Precipitation.None;

        return Weather.Precipitation;
    }

    /// <summary>The movement multiplier the elements cost a walker — 1 clear, 2 wet, 3 snow, 4 a blizzard.</summary>
    public static int TravelMultiplier(Precipitation falling)
    {
        switch (falling)
        {
            case Precipitation.Rain:
            case Precipitation.HeavyRain:
                return 2;

            case Precipitation.Snow:
                return 3;

            case Precipitation.Blizzard:
                return 4;

            default:
                return 1;
        }
    }

    /// <summary>The above-and-flying exemption: a flying walker is not slowed at all.</summary>
    public static int TravelMultiplier(Precipitation falling, AffFlags walker)
    {
        return (walker & AffFlags.Flying) != 0 ? 1 : TravelMultiplier(falling);
    }

    /// <summary>The line said before a walk costs more for the weather.</summary>
    public static string? TravelLine(Precipitation falling)
    {
        switch (falling)
        {
            case Precipitation.Rain:
            case Precipitation.HeavyRain:
                return RainSlows;

            case Precipitation.Snow:
                return SnowSlows;

            case Precipitation.Blizzard:
                return BlizzardSlows;

            default:
                return null;
        }
    }

    /// <summary>
    /// The line each <i>new</i> weather condition costs the walker, once: a
    /// walker whose condition has not changed since they last felt it hears
    /// nothing, and a flying walker feels no weather at all.
    /// </summary>
    /// <returns><c>null</c> when the condition is already felt.</returns>
    public static string? TravelLineOnce(Character? character)
    {
        if (character is null)
            return null;

        // Flying counts as no weather, so a flyer landing in rain hears the line once as if it had
        // just begun.
        Precipitation falling = (character.AffectedBy & AffFlags.Flying) != 0
            ? Precipitation.None
            : Outdoors(character);

        // The line is said only on a change, and the felt value is updated even when the new
        // condition has no line.
        if (falling == character.WeatherFelt)
            return null;

        character.WeatherFelt = falling;
        return TravelLine(falling);
    }

    /// <summary>
    /// Damage as the weather changes it for an attacker outside: snow doubles
    /// cold, heavy rain halves fire and doubles lightning.
    /// </summary>
    public static int ApplyToDamage(Character? attacker, DamageClass type, int damage,
        out string? line)
    {
        line = null;

        Precipitation falling = Outdoors(attacker);

        // Relies on the Precipitation order putting Snow and Blizzard at or past Snow, so both
        // sharpen cold.
        if (falling >= Precipitation.Snow && type == DamageClass.Cold)
        {
            line = ColdSharper;
            return damage * 2;
        }

        // Only heavy rain changes fire and lightning; light rain does nothing to damage.
        if (falling == Precipitation.HeavyRain)
        {
            if (type == DamageClass.Fire)
            {
                line = FireDoused;
                // Integer division, so 7 fire damage becomes 3.
                return damage / 2;
            }

            if (type == DamageClass.Lightning)
            {
                line = LightningAmplified;
                return damage * 2;
            }
        }

        return damage;
    }
}
