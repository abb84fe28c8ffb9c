using System;
using System.Collections.Generic;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Progression
{
    /// <summary>
    /// One improvement roll: 0 points when the skill did not go up.
    /// </summary>
    public struct SkillGain
    {
        /// <summary>
        /// Points actually added - this can be less than the roll if it was capped at
        /// <see cref="SkillImprovement.Mastery"/>.
        /// </summary>
        public int Points;

        /// <summary>True when the skill rose from a failed use rather than a success.</summary>
        public bool FromFailure;

        /// <summary>True when the skill went up.</summary>
        public bool Improved => Points > 0;
    }

    /// <summary>
    /// Skill improvement from use.
    /// <para>
    /// On a successful use the skill climbs toward <see cref="Mastery"/> in single points,
    /// more likely the further it still is from mastery. On a failed use it climbs 1-3 points
    /// at a time, more likely the higher it already is.
    /// </para>
    /// <para>
    /// Before either, the use must pass the learn chance: the character's intelligence learn
    /// bonus, divided by the difficulty multiplier and the class's rating of the skill, plus
    /// the character's level.
    /// </para>
    /// </summary>
    public static class SkillImprovement
    {
        /// <summary>The highest proficiency a skill can be raised to by use.</summary>
        public const int Mastery = 100;

        /// <summary>The success roll's clamps: never more likely than 95%, never less than 5%.</summary>
        public const int SuccessChanceMin = 5;

        public const int SuccessChanceMax = 95;

        /// <summary>The failure roll's clamps: capped at 30%, never below 5%.</summary>
        public const int FailureChanceMin = 5;

        public const int FailureChanceMax = 30;

        /// <summary>A failed use gains one to this many points.</summary>
        public const int MaxPointsFromFailure = 3;

        /// <summary>
        /// Whether the character could ever improve this skill with more use: the character
        /// must be a player, hold the skill below <see cref="Mastery"/>, the character's class
        /// must rate it (<see cref="SkillRatingTable.For"/>), and, for skills
        /// <see cref="ClassSkillLevels"/> knows, the class must place it at a level the
        /// character has reached.
        /// </summary>
        public static bool CanImprove(Character character, string skillName)
        {
            if (character == null || string.IsNullOrEmpty(skillName))
            {
                return false;
            }

            if (character.IsNpc)
            {
                return false;
            }

            int proficiency = character.Skills.Get(skillName);
            // Zero means not learned and 100 is mastery; both stop improvement.
            if (proficiency <= 0 || proficiency >= Mastery)
            {
                return false;
            }

            if (SkillRatingTable.For(character.ClassName, skillName) <= 0)
            {
                return false;
            }

            // Known skills need a level for the class, and that level reached. Skills with
            // no class rows fall back to the rating check alone.
            if (ClassSkillLevels.IsKnownSkill(skillName))
            {
                // A known skill with no level row for this class can never improve, even when the
                // class rates it.
                if (!ClassSkillLevels.TryGetLevel(character.ClassName, skillName, out int required))
                {
                    return false;
                }
                if (character.Level < required)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The chance, out of 1000, that this use promotes the skill. 0 when the character's
        /// class does not rate the skill at all.
        /// </summary>
        public static int LearnChance(Character character, string skillName, int difficultyMultiplier)
        {
            // A class that does not rate the skill returns zero, so no roll out of 1000 can pass.
            int rating = SkillRatingTable.For(character.ClassName, skillName);
            if (rating <= 0)
            {
                return 0;
            }
            // Clamps the multiplier to at least 1 so the divisor below cannot be zero or negative.
            if (difficultyMultiplier < 1)
            {
                difficultyMultiplier = 1;
            }

            int intelligence = character.CurrentStat(Stat.Intelligence);
            int intLearn = AttributeBonusTables.IntApp[Clamp(intelligence)].learnPercent;
            // Integer division: learn 60, multiplier 1, rating 2 gives 600 / 8 = 75, plus level 20
            // is 95 out of 1000.
            return (10 * intLearn) / (difficultyMultiplier * rating * 4)
                   + character.Level;
        }

        /// <summary>
        /// Rolls for improvement after a skill use. Does nothing unless the character could
        /// ever improve the skill (<see cref="CanImprove"/>) and the roll promotes it.
        /// <paramref name="success"/> chooses the success roll (95%/5%) over the failure one
        /// (30%/5%).
        /// </summary>
        public static SkillGain Improve(Character character, string skillName, bool success,
            int difficultyMultiplier, IRandomSource random)
        {
            var gain = default(SkillGain);
            if (random == null || !CanImprove(character, skillName))
            {
                return gain;
            }

            // The learn chance gate comes first; only uses that pass it reach the success or
            // failure roll.
            if (random.Range(1, 1000) > LearnChance(character, skillName, difficultyMultiplier))
            {
                return gain;
            }

            int proficiency = character.Skills.Get(skillName);
            int points;
            if (success)
            {
                // The success chance is the distance to mastery: at 40 it is 60%, and near mastery
                // it bottoms out at 5%.
                int chance = Clamp(Mastery - proficiency, SuccessChanceMin, SuccessChanceMax);
                if (random.Percent() >= chance)
                {
                    return gain;
                }
                points = 1;
            }
            else
            {
                // The failure chance is half the proficiency: at 40 it is 20%, capped at 30% from
                // 60 up.
                int chance = Clamp(proficiency / 2, FailureChanceMin, FailureChanceMax);
                if (random.Percent() >= chance)
                {
                    return gain;
                }
                points = random.Range(1, MaxPointsFromFailure);
                gain.FromFailure = true;
            }

            int raised = proficiency + points;
            // Capping keeps the skill at 100; points are reduced so Points reports only what was
            // actually added, e.g. 99 plus 3 records 1.
            if (raised > Mastery)
            {
                raised = Mastery;
                points = raised - proficiency;
            }

            character.Skills.Set(skillName, raised);
            gain.Points = points;
            return gain;
        }

        /// <summary>
        /// Overload that records the promotion as a <see cref="SkillLearned"/> in
        /// <paramref name="learned"/> when one happens.
        /// </summary>
        public static SkillGain Improve(Character character, string skillName, bool success,
            int difficultyMultiplier, IRandomSource random, ICollection<SkillLearned> learned)
        {
            // The collection is only touched when the skill rose; a null collection just skips
            // recording.
            SkillGain gain = Improve(character, skillName, success, difficultyMultiplier, random);
            if (gain.Improved && learned != null)
            {
                learned.Add(new SkillLearned
                {
                    Who = character,
                    SkillName = skillName,
                    Gain = gain,
                });
            }
            return gain;
        }

        private static int Clamp(int value, int low, int high)
        {
            return value < low ? low : value > high ? high : value;
        }

        private static int Clamp(int intelligence)
        {
            // Keeps the intelligence bonus table index within its bounds for any stat score.
            return Clamp(intelligence, 0, AttributeBonusTables.IntApp.Length - 1);
        }
    }
}
