namespace SelroVan.Rules.Progression;

/// <summary>The experience a player's death costs them.</summary>
public static class DeathPenalty
{
    /// <summary>The flat change when a player did the killing.</summary>
    public const long KilledByPlayer = -150L;

    /// <summary>Added back to a loss at a mob's hands.</summary>
    public const long Softening = 50L;

    /// <summary>The change to <paramref name="victim"/>'s experience. Nothing for a
    /// mob, nor for a player with no experience above their level's floor.</summary>
    public static long For(Character? victim, Character? killer)
    {
        if (victim == null || victim.IsNpc)
            return 0;

        // A level's floor is the experience that level takes, so the penalty never pushes a player
        // below it.
        long floor = Levelling.ExperienceForLevel(victim.Level);
        if (victim.Experience <= floor)
            return 0;

        // For example at floor 1000 with 1300 held: 2 * -300 / 3 + 50 = -150. Small losses go
        // positive; 1030 gives -20 + 50 = +30.
        if (killer != null && killer.IsNpc)
            return 2 * (floor - victim.Experience) / 3 + Softening;

        // A player killer, or none at all, costs a flat 150, even when that drops below the floor.
        return KilledByPlayer;
    }
}
