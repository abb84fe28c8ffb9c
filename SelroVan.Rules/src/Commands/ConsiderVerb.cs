/*
 * Builds the lines a player sees when sizing up a nearby character as a fight. The target is found
 * by name among nearby characters. The actor itself is rejected, and so is any target
 * Hostility.CanAttack refuses. The actor's group level total is then summed, and an experience
 * estimate is taken from Experience.RewardFor and ApplyGroupSplit. Level, health, armour and
 * experience each map to a phrase through a band function that returns on the first threshold the
 * value meets.
 */
using System;
using System.Collections.Generic;
using SelroVan.Rules.Admin;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Groups;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Progression;

namespace SelroVan.Rules.Commands
{
    public static class ConsiderVerb
    {
        public const string ConsiderWhom = "Consider killing whom?";
        public const string NotHere = "They're not here.";
        public const string DoNotThink = "Don't even think about it.";

        /// <summary>
        /// Returns an empty list for a null actor, one line for any refusal, and otherwise four
        /// lines. nearby is enumerated twice, once by WorldLocator.Find and once by the group loop,
        /// so it must yield the same characters each time.
        /// </summary>
        public static List<string> Consider(Character actor, string argument, IEnumerable<Character> nearby, IRandomSource random)
        {
            List<string> lines = new List<string>();
            if (actor == null) { return lines; }

            string name = (argument ?? "").Trim();
            if (name.Length == 0) { lines.Add(ConsiderWhom); return lines; }

            Character target = WorldLocator.Find(name, nearby);
            // A name that resolves to the actor counts the same as no match.
            if (target == null || ReferenceEquals(target, actor)) { lines.Add(NotHere); return lines; }
            if (!Hostility.CanAttack(actor, target)) { lines.Add(DoNotThink); return lines; }

            int groupLevels = 0;
            // Each nearby member for whom IsSameGroup holds adds its level. NPC members add half,
            // with integer division, so a level 15 NPC adds 7.
            foreach (Character member in nearby)
            {
                if (member != null && Grouping.IsSameGroup(member, actor))
                {
                    groupLevels += member.IsNpc ? member.Level / 2 : member.Level;
                }
            }
            // When no nearby member matched, the actor is treated as alone and its own level
            // becomes the group total.
            if (groupLevels == 0) { groupLevels = actor.Level; }

            // The raw reward for this target is adjusted by ApplyGroupSplit, using the actor's
            // level and the group total. The result is only used to pick an ExperienceLine band.
            long xp = Experience.ApplyGroupSplit(
                Experience.RewardFor(actor, target, random), actor.Level, groupLevels);

            // Uses current health, not maximum. A positive value means the target has more health
            // than the actor.
            int hpDiff = target.Health - actor.Health;
            // Only the Slash armour value is used. Integer division truncates toward zero, so -95
            // becomes -9 and 45 becomes 4.
            int acTenths = target.ArmourAt(ArmorCategory.Slash) / 10;
            int levelDiff = target.Level - actor.Level;

            // The level line stands alone. The other three are prefixed with " -" so they read as
            // sub-points under it.
            lines.Add(Act.Render(LevelLine(levelDiff), actor, target, actor));
            lines.Add(" -" + Act.Render(HealthLine(hpDiff), actor, target, actor));
            lines.Add(" -" + Act.Render(ArmourLine(acTenths), actor, target, actor));
            lines.Add(" -" + Act.Render(ExperienceLine(xp), actor, target, actor));
            return lines;
        }

        /// <summary>
        /// diff is the target's level minus the actor's. For example, -3 falls in the "fairly easy"
        /// band, and any diff from -1 to 1 reads as evenly matched.
        /// </summary>
        public static string LevelLine(int diff)
        {
            if (diff <= -10) { return "You could kill $N with your little toe."; }
            if (diff <= -5) { return "Easy, $N doesn't stand a chance against you."; }
            if (diff <= -2) { return "Looks like $N would be a fairly easy kill."; }
            if (diff <= 1) { return "You seem evenly matched with $N."; }
            if (diff <= 5) { return "Hmm, $N would be a tough adversary."; }
            if (diff <= 10) { return "Attacking $N could be hazardous to your health."; }
            return "Your chances against $N: dig your own grave and lie down in it.";
        }

        /// <summary>
        /// Bands run from the actor far ahead to the target far ahead. Any hpDiff from -49 to 50
        /// reads as about equal, and 75 gives "a little healthier".
        /// </summary>
        public static string HealthLine(int hpDiff)
        {
            if (hpDiff <= -300) { return "Your are tremendously healthier than $N."; }
            if (hpDiff <= -200) { return "You are a lot healthier than $N."; }
            if (hpDiff <= -100) { return "You are healthier than $N."; }
            if (hpDiff <= -50) { return "You are a little healthier than $N."; }
            if (hpDiff <= 50) { return "$N looks about as healthy as you."; }
            if (hpDiff <= 100) { return "$N is a little healthier than you."; }
            if (hpDiff <= 200) { return "$N is a lot healthier than you."; }
            if (hpDiff <= 300) { return "$N is a whole lot healthier than you."; }
            return "$N has incredible health compared to you.";
        }

        /// <summary>
        /// More negative armour means better protected. For example, -9 fails the -10 test and
        /// matches -8, giving "superbly armored".
        /// </summary>
        public static string ArmourLine(int acTenths)
        {
            if (acTenths <= -10) { return "$N looks nearly invulnerable!"; }
            if (acTenths <= -8) { return "$N looks superbly armored."; }
            if (acTenths <= -6) { return "$N looks heavily armored."; }
            if (acTenths <= -4) { return "$N looks very well-armored."; }
            if (acTenths <= -2) { return "$N looks well-armored."; }
            if (acTenths <= 0) { return "$N looks nicely armored."; }
            if (acTenths <= 2) { return "$N looks armored."; }
            if (acTenths <= 4) { return "$N looks somewhat armored."; }
            if (acTenths <= 6) { return "$N looks lightly armored."; }
            if (acTenths <= 8) { return "$N looks barely armored."; }
            return "$N looks almost defenseless.";
        }

        /// <summary>
        /// Checked from the highest threshold down. Zero or a negative estimate gives "not worth
        /// the time".
        /// </summary>
        public static string ExperienceLine(long xp)
        {
            if (xp >= 150) { return "You would learn a tremendous amount fighting $N."; }
            if (xp >= 100) { return "You would learn a lot fighting $N."; }
            if (xp >= 70) { return "$N looks skilled, you could use the combat experience."; }
            if (xp >= 50) { return "$N is worth defeating for experience."; }
            if (xp >= 30) { return "$N has good experience value in combat."; }
            if (xp >= 10) { return "You would get little experience defeating $N."; }
            if (xp >= 1) { return "$N is worth meager experience."; }
            return "$N would not be worth the time or effort.";
        }
    }
}
