using System.Collections.Generic;

namespace SelroVan.Rules.Tables;

/// <summary>
/// Which skills a class may ever hold, read from <see cref="ClassSkillLevels"/>: a skill the
/// class places at a level is open to it, once that level is reached.
/// </summary>
public static class ClassSkillAccess
{
    /// <summary>Whether the class is one the level table has a column for.</summary>
    public static bool HasAccessData(string className)
    {
        return ClassSkillLevels.IndexOf(className) >= 0;
    }

    /// <summary>Whether the class can learn the skill at any level.</summary>
    public static bool CanEverLearn(string className, string skillName)
    {
        return ClassSkillLevels.TryGetLevel(className, skillName, out _);
    }

    /// <summary>Every skill the class learns at some level, in the table's order.</summary>
    public static IEnumerable<string> GetGrantedSkills(string className)
    {
        var skills = new List<string>();
        foreach (string skill in ClassSkillLevels.Names)
            if (ClassSkillLevels.TryGetLevel(className, skill, out _))
                skills.Add(skill);
        return skills;
    }
}
