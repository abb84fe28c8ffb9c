/*
 * Handles training with a trainer NPC. The first visible nearby NPC with the Train flag becomes
 * the trainer. The first word of the argument is checked by prefix against list, convert and
 * points, and the full text is then tried as a group name and then as a skill name. Learning sets
 * each unknown skill to 75 and deducts the cost from actor.Trains. Trainer replies are rendered
 * through Say.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Commands
{
    public static class GainVerb
    {
        public const string NotHere = "You can't do that here.";
        public const string PardonMe = "Pardon me?";
        public const string NoConvert = "$N tells you 'I don't do that anymore.'";
        public const string NotReady = "$N tells you 'You are not yet ready.'";
        public const string NoPoint = "$N tells you 'There would be no point in that.'";
        public const string KnowGroup = "$N tells you 'You already know that group!'";
        public const string GroupBeyond = "$N tells you 'That group is beyond your powers.'";
        public const string GroupNotReady = "$N tells you 'You are not yet ready for that group.'";
        public const string FullGroup = "$N tells you 'You must learn the full group.'";
        public const string KnowSkill = "$N tells you 'You already know that skill!'";
        public const string SkillBeyond = "$N tells you 'That skill is beyond your powers.'";
        public const string SkillNotReady = "$N tells you 'You are not yet ready for that skill.'";
        public const string TrainsYou = "$N trains you in the art of {0}";
        public const string NotUnderstood = "$N tells you 'I do not understand...'";
        /// <summary>
        /// Each placeholder appears three times, so one pair of words fills three column headings.
        /// </summary>
        public const string ListHeader = "{0,-18} {1,-5} {0,-18} {1,-5} {0,-18} {1,-5}";

        /// <summary>
        /// nearby is enumerated once, stopping at the first qualifying trainer. NPCs and a null
        /// actor get an empty result.
        /// </summary>
        public static GainResult Gain(Character actor, string argument, IEnumerable<Character> nearby)
        {
            GainResult result = new GainResult { ToActor = new List<string>() };
            if (actor == null || actor.IsNpc) { return result; }

            Character trainer = null;
            foreach (Character character in nearby)
            {
                if (character != null && character.IsNpc && (character.ActFlags & ActFlags.Train) != 0 && Visibility.CanSee(actor, character))
                {
                    trainer = character;
                    break;
                }
            }

            if (trainer == null) { result.ToActor.Add(NotHere); return result; }
            result.Trainer = trainer;

            string text = (argument ?? "").Trim();
            // Only the first word picks a sub-command, while the group and skill lookups use the
            // whole text.
            string subCommand = text.Split(' ')[0].ToLowerInvariant();

            // An empty argument is answered through TrainerSays, not ToActor.
            if (subCommand.Length == 0) { result.TrainerSays = PardonMe; return result; }

            // The typed word must be a prefix of the sub-command, so "l" and "li" both list. These
            // checks run before name lookups, so a first word like "p" always means points.
            if ("list".StartsWith(subCommand)) { result.ToActor.AddRange(List(actor)); return result; }
            if ("convert".StartsWith(subCommand)) { result.ToActor.Add(Say(NoConvert, actor, trainer)); return result; }
            // Points only answers: fewer than 2 trains gives NotReady, otherwise NoPoint. Trains
            // are not changed.
            if ("points".StartsWith(subCommand)) { result.ToActor.Add(Say(actor.Trains < 2 ? NotReady : NoPoint, actor, trainer)); return result; }

            GroupInfo? group = GroupTable.Find(text);
            if (group.HasValue)
            {
                // An empty resolved set never counts as already known.
                HashSet<string> refs = GroupTable.ResolveSkillNames(group.Value.name);
                bool hasIt = refs.Count > 0;
                foreach (string skill in refs)
                {
                    if (!actor.Skills.Knows(skill)) { hasIt = false; break; }
                }

                int cost = GroupRating(group.Value, actor.ClassName);
                if (hasIt) { result.ToActor.Add(Say(KnowGroup, actor, trainer)); }
                else if (cost <= 0) { result.ToActor.Add(Say(GroupBeyond, actor, trainer)); }
                else if (actor.Trains < cost) { result.ToActor.Add(Say(GroupNotReady, actor, trainer)); }
                else
                {
                    // Only missing skills are set, so skills already known keep their current
                    // level.
                    foreach (string skill in refs)
                    {
                        if (!actor.Skills.Knows(skill)) { actor.Skills.Set(skill, 75); }
                    }
                    actor.Trains -= cost;
                    result.ToActor.Add(Say(string.Format(TrainsYou, group.Value.name), actor, trainer));
                }
                return result;
            }

            string skillName = SkillNames.Resolve(text);
            if (skillName != null)
            {
                int cost = SkillRatingTable.For(actor.ClassName, skillName);
                // Spells are refused one at a time, and this check comes before the known-skill
                // check.
                if (SkillListing.IsSpell(skillName)) { result.ToActor.Add(Say(FullGroup, actor, trainer)); }
                else if (actor.Skills.Knows(skillName)) { result.ToActor.Add(Say(KnowSkill, actor, trainer)); }
                else if (cost <= 0) { result.ToActor.Add(Say(SkillBeyond, actor, trainer)); }
                else if (actor.Trains < cost) { result.ToActor.Add(Say(SkillNotReady, actor, trainer)); }
                else
                {
                    actor.Skills.Set(skillName, 75);
                    actor.Trains -= cost;
                    result.ToActor.Add(Say(string.Format(TrainsYou, skillName), actor, trainer));
                }
                return result;
            }

            result.ToActor.Add(Say(NotUnderstood, actor, trainer));
            return result;
        }

        /// <summary>
        /// Builds two tables, groups then skills, three entries per row, each entry padded to 25
        /// characters. Entries with a cost of zero or less, fully known groups, known skills and
        /// spells are omitted.
        /// </summary>
        public static List<string> List(Character actor)
        {
            List<string> output = new List<string> { string.Format(ListHeader, "group", "cost") };
            StringBuilder line = new StringBuilder();
            int column = 0;

            foreach (GroupInfo group in GroupTable.All)
            {
                int cost = GroupRating(group, actor.ClassName);
                if (cost <= 0) { continue; }

                bool hasIt = true;
                HashSet<string> refs = GroupTable.ResolveSkillNames(group.name);
                if (refs.Count == 0) { hasIt = false; }
                foreach (string skill in refs)
                {
                    if (!actor.Skills.Knows(skill)) { hasIt = false; break; }
                }

                if (hasIt) { continue; }

                // The row is flushed after every third entry.
                line.Append(string.Format("{0,-18} {1,-5} ", group.name, cost));
                if (++column % 3 == 0)
                {
                    output.Add(line.ToString());
                    line.Clear();
                }
            }
            // A partial last group row is flushed and the builder cleared so the skill table
            // starts on a new row.
            if (line.Length > 0) { output.Add(line.ToString()); line.Clear(); }

            output.Add("");
            output.Add(string.Format(ListHeader, "skill", "cost"));

            column = 0;
            foreach (string skillName in SkillNames.All())
            {
                if (SkillListing.IsSpell(skillName)) { continue; }
                if (actor.Skills.Knows(skillName)) { continue; }

                int cost = SkillRatingTable.For(actor.ClassName, skillName);
                if (cost <= 0) { continue; }

                line.Append(string.Format("{0,-18} {1,-5} ", skillName, cost));
                if (++column % 3 == 0)
                {
                    output.Add(line.ToString());
                    line.Clear();
                }
            }
            if (line.Length > 0) { output.Add(line.ToString()); }

            return output;
        }

        private static int GroupRating(GroupInfo group, string className)
        {
            return 0;
        }

        /// <summary>
        /// The trainer is passed as the second character, the one the $N replies refer to.
        /// </summary>
        private static string Say(string format, Character actor, Character trainer)
        {
            return Act.Render(format, actor, trainer, actor);
        }
    }
}
