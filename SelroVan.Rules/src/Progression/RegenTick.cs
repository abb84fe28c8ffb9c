using System.Collections.Generic;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Progression
{
    /// <summary>
    /// What one pass of regeneration restored.
    /// </summary>
    public struct RegenTick
    {
        public int Health;
        public int Mana;
        public int Stamina;

        /// <summary>
        /// Skills learned during the pass.
        /// </summary>
        public List<SkillLearned> Learned;

        /// <summary>
        /// True when any of the three pools rose; a pass that restored nothing reports false even
        /// if skills were learned.
        /// </summary>
        public bool Restored => Health > 0 || Mana > 0 || Stamina > 0;
    }

    /// <summary>
    /// Skills the class grants as it levels.
    /// <para>
    /// A skill is granted once the character has reached the level its class learns it at,
    /// and opens at <see cref="StartingProficiency"/>. Skills the class has no level for are
    /// never granted.
    /// </para>
    /// </summary>
    public static class SkillGrants
    {
        /// <summary>
        /// The proficiency a newly granted skill opens at.
        /// </summary>
        public const int StartingProficiency = 75;

        /// <summary>
        /// Grants every skill the class has reached the level to hold and the character does
        /// not have at all. Returns the skills granted this pass. A skill already held is never
        /// touched. NPCs get nothing.
        /// </summary>
        public static IReadOnlyList<string> GrantAvailable(Character character)
        {
            // Always returns a list, empty when nothing was granted, so callers need no null
            // check.
            var granted = new List<string>();
            if (character == null || character.IsNpc)
            {
                return granted;
            }
            // A class with no access data grants nothing.
            if (!ClassSkillAccess.HasAccessData(character.ClassName))
            {
                return granted;
            }

            // Order of granting follows the order the access table lists the class's skills.
            foreach (string skill in ClassSkillAccess.GetGrantedSkills(character.ClassName))
            {
                // Any positive proficiency counts as held, so a partially trained skill is never
                // reset to the starting value.
                if (character.Skills.Get(skill) > 0)
                {
                    continue;
                }
                // Only skills the class places at a level are granted, and only once that
                // level is reached.
                if (!ClassSkillLevels.TryGetLevel(character.ClassName, skill, out int required)
                    || character.Level < required)
                {
                    continue;
                }
                // Grants set proficiency straight to 75, whatever the class rating.
                character.Skills.Set(skill, StartingProficiency);
                granted.Add(skill);
            }
            return granted;
        }
    }
}
