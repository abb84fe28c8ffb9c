/*
 * Settles a steal attempt against a visible target, and on success moves coins or one carried item
 * from the victim to the thief. Steal parses what to take and from whom, finds the target among
 * those the thief can see, checks that an attack is allowed, then rolls whether the thief is
 * caught. A catch strips Sneak and fills in the lines for the victim, the bystanders and the yell.
 * Success takes a percentage of the coins or one loose inventory item. The steal skill may improve
 * after an NPC catch and after each success.
 */
using System;
using System.Collections.Generic;
using SelroVan.Rules.Admin;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.War;

namespace SelroVan.Rules.Commands
{
    /// <summary>
    /// STEAL — a fraction of the victim's gold and silver, or one of their
    /// carried items, by the thief's skill. Coins and items change hands here;
    /// the result says what the actor and the others should see. The fight it
    /// may provoke is the command layer's business (Retaliates says so).
    ///
    /// Expected syntax: steal &lt;item/coin&gt; &lt;target&gt;.
    /// </summary>
    public static class StealVerb
    {
        public const string SkillName = "steal";
        public const string StealWhat = "Steal what from whom?";
        public const string NotHere = "They aren't here.";
        public const string Pointless = "That's pointless.";
        public const string Oops = "Oops.";
        public const string TriedOnYou = "$n tried to steal from you.";
        public const string TriedOnThem = "$n tried to steal from $N.";
        public const string NoCoins = "You couldn't get any coins.";
        public const string CannotFind = "You can't find it.";
        public const string CannotPry = "You can't pry it away.";
        public const string HandsFull = "You have your hands full.";
        public const string Pocket = "You pocket $p.";
        public const string GotIt = "Got it!";
        public const string CaughtStealing = "{0} was caught stealing!!";

        /// <summary>A thief can't reach anyone this many levels on either side.</summary>
        public const int LevelGap = 40;

        /// <summary>
        /// The yell formats take the thief's name as {0} and, where it appears, "her" or "his" as
        /// {1}.
        /// </summary>
        public static readonly string[] Yells =
        {
            "{0} is a lousy thief!",
            "{0} couldn't rob {1} way out of a paper bag!",
            "{0} tried to rob me!",
            "Keep your hands out of there, {0}!",
        };

        /// <param name="nearby">
        /// The characters the verb looks for the target among — anyone in line
        /// of the actor (including the actor).
        /// </param>
        public static StealResult Steal(
            Character actor,
            string argument,
            IEnumerable<Character> nearby,
            IRandomSource random)
        {
            var result = new StealResult { ToActor = new List<string>() };
            if (actor == null || random == null) return result;

            string[] words = (argument ?? "").Trim().Split(
                new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2)
            {
                result.ToActor.Add(StealWhat);
                return result;
            }
            string what = words[0];
            string whom = words[1];

            // Only those the thief can see are looked among.
            var seen = new List<Character>();
            // The actor stays in the list even if unseen, so naming oneself reaches the Pointless
            // reply instead of NotHere.
            foreach (Character there in nearby)
                if (there != null && (ReferenceEquals(there, actor) || Visibility.CanSee(actor, there)))
                    seen.Add(there);

            Character target = WorldLocator.Find(whom, seen);
            if (target == null)
            {
                result.ToActor.Add(NotHere);
                return result;
            }
            if (ReferenceEquals(target, actor))
            {
                result.ToActor.Add(Pointless);
                return result;
            }
            // When an attack isn't allowed, the attempt ends. Only a same-kingdom target of level
            // 6 or below gets a line; otherwise ToActor stays empty and Victim stays unset.
            if (!Hostility.CanAttack(actor, target))
            {
                if (actor.Kingdom == target.Kingdom && target.Level <= 6)
                    result.ToActor.Add("They are still learning leave them alone.");
                return result;
            }

            result.Victim = target;

            // The catch roll: -10 on a sleeper, +25 when the victim can't see
            // the thief, +50 otherwise.
            int chance = random.Percent();
            // Example: against a skill of 75, a roll of 30 on an awake victim who sees the thief
            // becomes 80 and is caught. A roll of 80 on a sleeper becomes 70 and passes.
            if ((int)target.Position <= (int)Position.Sleeping)
                chance -= 10;
            else if (!Visibility.CanSee(target, actor))
                chance += 25;
            else
                chance += 50;

            // The level gap applies only between two players, and an NPC thief is never caught by
            // the roll, so an NPC thief always gets past this point.
            bool gapTooBig = !actor.IsNpc && !target.IsNpc
                && (actor.Level + LevelGap < target.Level || actor.Level - LevelGap > target.Level);
            bool caught = !actor.IsNpc && chance > Combat.SkillLookup.Of(actor, SkillName);

            if (gapTooBig || caught)
            {
                result.ToActor.Add(Oops);
                // A caught thief loses Sneak, and the affect cache is refreshed so the removal
                // takes effect.
                actor.SelfAffects &= ~AffFlags.Sneak;
                actor.RecomputeAffectCache();

                result.ToVictim = TriedOnYou;
                result.ToOthers = TriedOnThem;

                string her = actor.Sex == Sex.Female ? "her" : "his";
                result.VictimYells = string.Format(
                    Yells[random.Range(0, Yells.Length - 1)], actor.Name, her);

                if (!actor.IsNpc)
                {
                    // Against an NPC the skill may still improve, and Retaliates tells the command
                    // layer to start the fight. Against a player, the thief is marked through
                    // Treachery instead.
                    if (target.IsNpc)
                    {
                        actor.Skills.CheckImprove(SkillName, random, 2);
                        result.Retaliates = true; // mobs raise hell
                    }
                    else
                    {
                        string plea = Treachery.MarkThief(actor, target);
                        // When marking returns a plea, the thief sees it in colour and news of the
                        // theft goes to the victim's kingdom.
                        if (plea != null)
                        {
                            result.ToActor.Add("{Y" + plea + "{x");
                            result.News = string.Format(CaughtStealing, actor.Name);
                            result.NewsTo = target.Kingdom;
                        }
                    }
                }
                return result;
            }

            // Coins — any spelling of the money words.
            string wanted = what.ToLowerInvariant();
            if (wanted == "coin" || wanted == "coins" || wanted == "gold" || wanted == "silver")
            {
                // Each coin type takes its own random.Range(1, level) roll as a percentage, with
                // level floored at 1. For example, a roll of 10 on 500 gold takes 50. Integer
                // division can round a small purse down to zero.
                long gold = (target.Gold * random.Range(1, Math.Max(1, actor.Level))) / 100;
                long silver = (target.Silver * random.Range(1, Math.Max(1, actor.Level))) / 100;
                if (gold <= 0 && silver <= 0)
                {
                    result.ToActor.Add(NoCoins);
                    return result;
                }

                actor.Gold += gold;
                actor.Silver += silver;
                target.Gold -= gold;
                target.Silver -= silver;

                // The message names only the coin types that actually moved.
                if (silver <= 0)
                    result.ToActor.Add($"Bingo!  You got {gold} gold coins.");
                else if (gold <= 0)
                    result.ToActor.Add($"Bingo!  You got {silver} silver coins.");
                else
                    result.ToActor.Add($"Bingo!  You got {silver} silver and {gold} gold coins.");

                actor.Skills.CheckImprove(SkillName, random, 2);
                return result;
            }

            // An item — carried, not worn — that would fall loose.
            Item found = null;
            // The first carried, unworn item matching the typed name is chosen; worn gear is never
            // considered.
            foreach (Item carried in target.Inventory)
                if (carried != null && !carried.IsWorn && ItemVerbs.Matches(carried, what))
                {
                    found = carried;
                    break;
                }

            if (found == null)
            {
                result.ToActor.Add(CannotFind);
                return result;
            }

            // An item is stuck when the victim couldn't drop it, when it has the Inventory flag,
            // or when its template level is above the thief's.
            bool stuck = !ItemVerbs.CanDrop(target, found)
                || (found.EffectiveExtraFlags & ItemExtraFlags.Inventory) != 0
                || found.Template.Level > actor.Level;
            if (stuck)
            {
                result.ToActor.Add(CannotPry);
                return result;
            }
            // Carrying is checked before anything moves, so a thief with full hands leaves the
            // victim's inventory untouched.
            if (!Carrying.CanCarry(actor, found))
            {
                result.ToActor.Add(HandsFull);
                return result;
            }

            // The item leaves the victim's inventory first and then goes to the thief. The Pocket
            // line renders it as $p.
            target.Inventory.Remove(found);
            Carrying.TryTake(actor, found);

            result.ToActor.Add(Act.Render(Pocket, actor, null, actor, null, null, found, null));
            actor.Skills.CheckImprove(SkillName, random, 2);
            result.ToActor.Add(GotIt);
            return result;
        }
    }
}
