/*
 * Geometry for area spells: picks a blast centre, builds a Blast record for it, and selects which
 * nearby characters fall inside a circle around it. HarmedBy and ReachedBy both rest on Within, a
 * squared-distance test on X and Y. They differ only in their filters: HarmedBy also drops the
 * caster and anyone Hostility.CanSpell rejects.
 */
using System.Collections.Generic;

namespace SelroVan.Rules.Combat;

public static class AreaEffect
{
    public const float Radius = 6f;

    public static Character? CentreOf(Character caster, Character? target)
    {
        // With no target the blast lands on the caster, so the result is null only when both are
        // null.
        return target ?? caster;
    }

    public readonly struct Blast
    {
        public readonly float X;

        public readonly float Y;

        public readonly float Radius;

        public Blast(float x, float y, float radius)
        {
            X = x;
            Y = y;
            Radius = radius;
        }
    }

    public static Blast? BlastAt(Character? centre, float radius = Radius)
    {
        return centre == null ? (Blast?)null : new Blast(centre.X, centre.Y, radius);
    }

    public static bool Within(Character? centre, Character? other, float radius = Radius)
    {
        if (centre == null || other == null)
        {
            return false;
        }

        float dx = other.X - centre.X;
        float dy = other.Y - centre.Y;

        // Comparing squared values skips a square root and keeps the edge inclusive: at dx 3, dy 4
        // the sum is 25, within 36 for the default radius 6, and a point exactly 6 away still
        // counts.
        return dx * dx + dy * dy <= radius * radius;
    }

    public static List<Character> HarmedBy(Character? caster, Character? centre, IEnumerable<Character>? nearby, float radius = Radius)
    {
        var harmed = new List<Character>();

        if (caster == null || centre == null || nearby == null)
        {
            return harmed;
        }

        foreach (Character who in nearby)
        {
            if (who == null || ReferenceEquals(who, caster) || who.IsDead)
            {
                continue;
            }

            if (Within(centre, who, radius) && Hostility.CanSpell(caster, who))
            {
                harmed.Add(who);
            }
        }

        return harmed;
    }

    public static List<Character> ReachedBy(Character? centre, IEnumerable<Character>? nearby, float radius = Radius)
    {
        var reached = new List<Character>();

        if (centre == null || nearby == null)
        {
            return reached;
        }

        foreach (Character who in nearby)
        {
            if (who != null && !who.IsDead && Within(centre, who, radius))
            {
                reached.Add(who);
            }
        }

        return reached;
    }
}
