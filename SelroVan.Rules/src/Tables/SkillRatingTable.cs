namespace SelroVan.Rules.Tables;

/// <summary>
/// How hard a class finds a skill: the trains it costs to gain and the divisor of its chance
/// to improve by use. The rating follows the level the class learns the skill at, one plus a
/// point for every ten levels, so a skill of a class's first levels is rated 1 and one of level
/// 50 is rated 6. A class that can never learn the skill rates it 0.
/// </summary>
public static class SkillRatingTable
{
    /// <summary>The rating of <paramref name="skillName"/> for the class; 0 when the class never learns it.</summary>
    public static int For(string className, string skillName)
    {
        if (!ClassSkillLevels.TryGetLevel(className, skillName, out int level))
        {
            return 0;
        }
        return 1 + level / 10;
    }
}
