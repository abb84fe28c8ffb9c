using System;
using System.Collections.Generic;

namespace SelroVan.Rules
{
    /// <summary>
    /// A character's skills and how well they know each one, 0 to 100 percent.
    /// Skill names are compared without case. A missing skill reads as 0.
    /// </summary>
    public class SkillSet
    {
        /// <summary>The percentage an unlocked skill starts at.</summary>
        public const int UnlockedAt = 85;

        /// <summary>No skill improves past this.</summary>
        public const int Maximum = 100;

        /// <summary>
        /// Practice percentage at or above which a skill counts as adept.
        /// </summary>
        public const int Adept = 75;

        /// <summary>
        /// Case-insensitive keys, so "Parry" and "parry" are one skill.
        /// </summary>
        private readonly Dictionary<string, int> learned = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>How well a skill is known. 0 if it is not in the set at all.</summary>
        public int Get(string skill)
            => skill != null && learned.TryGetValue(skill, out int percent) ? percent : 0;

        /// <summary>
        /// Zero and absent are the same, since Set never stores 0.
        /// </summary>
        public bool Knows(string skill) => Get(skill) > 0;

        /// <summary>Sets a percentage outright, for tests and the loader. Clamps to 0-Maximum.</summary>
        public void Set(string skill, int percent)
        {
            if (string.IsNullOrEmpty(skill)) return;
            // Zero or less removes the skill rather than storing it, keeping Knows and Get
            // consistent.
            if (percent <= 0)
            {
                learned.Remove(skill);
            }
            else
            {
                learned[skill] = percent > Maximum ? Maximum : percent;
            }
        }

        /// <summary>
        /// Gives a skill the character does not know yet at UnlockedAt.
        /// No-op for a skill the character already knows.
        /// </summary>
        public void Unlock(string skill)
        {
            // A known skill keeps its value, even when it is below UnlockedAt.
            if (string.IsNullOrEmpty(skill) || Knows(skill)) return;
            learned[skill] = UnlockedAt;
        }

        /// <summary>
        /// Improves a skill by one point: the skill must be known, must not be at
        /// Maximum, and the percentage roll must not exceed <paramref name="chancePercent"/>.
        /// The caller sets the chance.
        /// </summary>
        public bool CheckImprove(string skill, IRandomSource random, int chancePercent)
        {
            // Throws on null random even when the skill is unknown and nothing would be rolled.
            if (random == null)
                throw new ArgumentNullException(nameof(random));

            int current = Get(skill);
            // An unknown skill never improves, nor one already at Maximum.
            if (current <= 0 || current >= Maximum)
                return false;

            // Roll of 1 to 100: a chance of 0 never improves, and 100 or more always does.
            if (random.Percent() > chancePercent)
                return false;

            // One point only, so from 99 it can reach Maximum and never pass it.
            learned[skill] = current + 1;
            return true;
        }

        /// <summary>Every learned skill and its percentage, for the loader. Read-only.</summary>
        public IReadOnlyDictionary<string, int> All => learned;

        /// <summary>Forgets every skill, for tests.</summary>
        public void Clear() => learned.Clear();
    }
}
