namespace SelroVan.Rules.Movement;

using System;

/// <summary>
/// How much room a character takes up, from his size. <see cref="RadiusFor"/> is the body's own radius, kept between
/// characters; <see cref="TerrainRadiusFor"/> is the radius used against terrain. An unknown size counts as Medium.
/// </summary>
public static class Footprint
{
    /// <summary>
    /// Indexed by the integer value of Size, Tiny first; RadiusFor and the terrain table rely on
    /// the same order, and index 2 is the Medium fallback.
    /// </summary>
    private static readonly float[] Radii =
    {
        0.25f, // Tiny
        0.35f, // Small
        0.45f, // Medium
        0.70f, // Large
        1.00f, // Huge
        1.50f, // Giant
    };

    /// <summary>
    /// The radius a character of <paramref name="size"/> keeps from terrain. Large is no wider than Medium, and Huge and Giant
    /// are narrower than their bodies.
    /// </summary>
    public static float TerrainRadiusFor(Size size)
    {
        var sizeAsInt = (int)size;
        // A size outside the table, negative or past Giant, falls back to index 2, the Medium
        // entry, rather than throwing.
        return sizeAsInt >= 0 && sizeAsInt < TerrainRadii.Length ? TerrainRadii[sizeAsInt] : TerrainRadii[2];
    }

    private static readonly float[] TerrainRadii =
    {
        0.25f, // Tiny
        0.35f, // Small
        0.45f, // Medium
        0.45f, // Large
        0.60f, // Huge
        0.90f, // Giant
    };

    /// <inheritdoc cref="TerrainRadiusFor"/>
    public static float TerrainRadiusOf(Character character) => TerrainRadiusFor(character?.Size ?? Size.Medium);

    /// <summary>
    /// The body's own radius between characters, with an unknown size read as Medium.
    /// </summary>
    public static float RadiusFor(Size size)
    {
        var sizeAsInt = (int)size;
        // Same bounds check as the terrain radius: out-of-range sizes read as Medium, 0.45.
        return sizeAsInt >= 0 && sizeAsInt < Radii.Length ? Radii[sizeAsInt] : Radii[2];
    }

    /// <summary>Just the size; nothing needs its identity.</summary>
    public static float RadiusOf(Character character) => RadiusFor(character?.Size ?? Size.Medium);

    /// <summary>How much room there is between two characters from their centres a measured distance apart.</summary>
    public static float GapBetween(float centreDistance, Character a, Character b) =>
        Math.Max(0f, centreDistance - RadiusOf(a) - RadiusOf(b));
}
