namespace SelroVan.Rules.Items;

using SelroVan.Rules;
using SelroVan.Rules.Flags;

/// <summary>
/// An item of furniture — a bed, a chair, a stool: its <see cref="Item.Template"/>'s
/// <see cref="ItemTemplate.Postures"/> say whether a character may stand, sit, rest or sleep
/// at, on or in it, and its heal and mana percents scale what a character regains on it.
/// </summary>
public static class Furniture
{
    /// <summary>The neutral scale factor for <see cref="HealPercent"/> and
    /// <see cref="ManaPercent"/>.</summary>
    public const int NeutralPercent = 100;

    /// <summary>Whether the given item is furniture at all.</summary>
    public static bool Is(Item? item)
        => item != null && item.Type == ItemType.Furniture;

    /// <summary>Whether the given item is furniture (<see cref="Is"/>) whose own
    /// <see cref="ItemTemplate.Postures"/> serve the given posture in any way.</summary>
    public static bool Allows(Item? item, Position posture)
    {
        // Items that are not furniture serve no posture, whatever flags their template holds.
        if (!Is(item)) return false;
        // Any of the at, on or in bits for the posture is enough.
        return (Flagged(item!) & For(posture)) != 0;
    }

    /// <summary>The <see cref="FurnitureFlags"/> bits — at, on and in — that say a piece of
    /// furniture serves the given posture.</summary>
    public static FurnitureFlags For(Position posture) => posture switch
    {
        Position.Standing => FurnitureFlags.StandAt | FurnitureFlags.StandOn | FurnitureFlags.StandIn,
        Position.Sitting => FurnitureFlags.SitAt | FurnitureFlags.SitOn | FurnitureFlags.SitIn,
        Position.Resting => FurnitureFlags.RestAt | FurnitureFlags.RestOn | FurnitureFlags.RestIn,
        Position.Sleeping => FurnitureFlags.SleepAt | FurnitureFlags.SleepOn | FurnitureFlags.SleepIn,
        _ => FurnitureFlags.None,
    };

    /// <summary>The "at/on/in" preposition for a posture on a piece of furniture: "at" when the
    /// furniture serves the posture at it, else "on" when it serves it on it, else "in".</summary>
    public static string Preposition(Item item, Position posture)
    {
        // Flagged returns None for items that are not furniture, so every posture then falls to
        // "in".
        FurnitureFlags flags = Flagged(item);
        // "at" is checked before "on", so furniture flagged both ways reads "at".
        if (posture == Position.Sitting && flags.HasFlag(FurnitureFlags.SitAt)) return "at";
        if (posture == Position.Sitting && flags.HasFlag(FurnitureFlags.SitOn)) return "on";
        if (posture == Position.Resting && flags.HasFlag(FurnitureFlags.RestAt)) return "at";
        if (posture == Position.Resting && flags.HasFlag(FurnitureFlags.RestOn)) return "on";
        if (posture == Position.Sleeping && flags.HasFlag(FurnitureFlags.SleepAt)) return "at";
        if (posture == Position.Sleeping && flags.HasFlag(FurnitureFlags.SleepOn)) return "on";
        if (posture == Position.Standing && flags.HasFlag(FurnitureFlags.StandAt)) return "at";
        if (posture == Position.Standing && flags.HasFlag(FurnitureFlags.StandOn)) return "on";
        // "in" is the default for any posture with no at or on bit, including postures outside the
        // four handled here and items with no flags.
        return "in";
    }

    /// <summary>How many people can be using the given piece of furniture at once. Zero when
    /// the item is not furniture (<see cref="Is"/> false).</summary>
    public static int Capacity(Item? item)
        => Is(item) ? item!.Template!.FurnitureCapacity : 0;

    /// <summary>The item-level heal percent multiplier; <see cref="NeutralPercent"/> when the
    /// item is not furniture.</summary>
    public static int HealPercent(Item? item)
        => Is(item) ? item!.Template!.HealPercent : NeutralPercent;

    /// <summary>The item-level mana percent multiplier; <see cref="NeutralPercent"/> when the
    /// item is not furniture.</summary>
    public static int ManaPercent(Item? item)
        => Is(item) ? item!.Template!.ManaPercent : NeutralPercent;

    /// <summary>Applies <see cref="HealPercent"/>/<see cref="ManaPercent"/> to an already-computed
    /// health/mana gain; the gain is unchanged when <paramref name="on"/> is not
    /// furniture.</summary>
    public static int Apply(int gain, Item? on, bool mana = false)
    {
        // Items that are not furniture leave the gain unchanged, without any percent arithmetic.
        if (!Is(on)) return gain;
        // The mana flag picks which percent applies; the default scales health.
        int percent = mana ? ManaPercent(on) : HealPercent(on);
        // Integer division rounds toward zero: a gain of 7 at 150 percent gives 1050 / 100 = 10.
        return gain * percent / NeutralPercent;
    }

    /// <summary>
    /// Returns None for items that are not furniture, so callers need not check first.
    /// </summary>
    private static FurnitureFlags Flagged(Item item)
        => Is(item) ? item.Template!.Postures : FurnitureFlags.None;
}
