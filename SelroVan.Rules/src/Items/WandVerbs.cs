/*
 * Resolves the brandish and zap verbs into a result object; the caller then prints, casts and
 * destroys items. Each verb checks the held item in turn, and each failed check returns a refusal.
 * A verb that passes marks the item spent, queues act lines, rolls Invokes and then casts the
 * item's spell through ItemCasting. Every target gets its own cast and its own learning roll.
 * Consume runs last on every path that gets past the checks, so a charge goes even on a failed
 * roll, and the item is flagged destroyed when no charges remain.
 */
using SelroVan.Rules.Combat;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Progression;
using SelroVan.Rules.Tables;
using System.Collections.Generic;

namespace SelroVan.Rules.Items
{
    /// <summary>
    /// brandish and zap (Wrath's act_obj.c). Both use up a charge of the held item
    /// whether or not the invocation takes; the skill decides whether it takes:
    /// 20 + skill*4/5 against a percentage roll. The item is destroyed when its
    /// last charge is gone.
    ///
    /// Brandish affects the room: every character in it that the spell's target
    /// column admits takes the cast in turn. Zap needs a victim or an object; a
    /// blank argument while fighting zaps the opponent.
    /// </summary>
    public static class WandVerbs
    {
        public const string WandSkill = "wands";
        public const string StaffSkill = "staves";

        /// <summary>
        /// Both skill names the two verbs train, wands for zap and staves for brandish.
        /// </summary>
        public static readonly string[] SkillNames = { WandSkill, StaffSkill };

        /// <summary>
        /// Passed to SkillOutcomes.Learn as the learning difficulty on every success and failure
        /// roll.
        /// </summary>
        public const int Difficulty = 2;
        /// <summary>
        /// Copied into the result's Beats on every invocation that gets past the refusals, whether
        /// or not the roll takes.
        /// </summary>
        public const int WaitBeats = 24;

        public const string HoldNothing = "You hold nothing in your hand.";
        public const string OnlyWithStaff = "You can brandish only with a staff.";
        public const string OnlyWithWand = "You can zap only with a wand.";
        public const string ZapWhat = "Zap whom or what?";
        public const string CannotFindIt = "You can't find it.";
        public const string YouBrandish = "You brandish $p.";
        public const string HeBrandishes = "$n brandishes $p.";
        public const string FailToInvoke = "You fail to invoke $p.";
        public const string NothingHappens = "...and nothing happens.";
        public const string StaffGone = "Your $p blazes bright and is gone.";
        public const string HisStaffGone = "$n's $p blazes bright and is gone.";
        public const string YouZapVictim = "You zap $N with $p.";
        public const string HeZapsVictim = "$n zaps $N with $p.";
        public const string HeZapsYou = "$n zaps you with $p.";
        public const string YouZapObject = "You zap $P with $p.";
        public const string HeZapsObject = "$n zaps $P with $p.";
        public const string SmokeAndSparks = "Your efforts with $p produce only smoke and sparks.";
        public const string HisSmokeAndSparks = "$n's efforts with $p produce only smoke and sparks.";
        public const string WandGone = "Your $p explodes into fragments.";
        public const string HisWandGone = "$n's $p explodes into fragments.";

        /// <summary>Whether the invocation takes: never below the item's level, otherwise
        /// 20 + skill*4/5 against a percentage roll.</summary>
        public static bool Invokes(Character user, Item item, string skillName, IRandomSource random)
        {
            if (user == null || item == null || random == null)
            {
                return false;
            }
            // A user below the item's level always fails, whatever the skill.
            if (user.Level < item.Level)
            {
                return false;
            }
            // The multiplication comes before the integer division. Skill 75 gives 20 + 300/5 =
            // 80, skill 0 gives 20, and skill 100 gives 100.
            int chance = 20 + SkillLookup.Of(user, skillName) * 4 / 5;
            return random.Percent() < chance;
        }

        /// <summary>do_brandish</summary>
        public static WandResult Brandish(
            Character user,
            IReadOnlyList<Character> inRoom,
            IRandomSource random,
            float now = 0f,
            float roundSeconds = 0f)
        {
            WandResult result = New();
            if (user == null)
            {
                // A null message means the caller gets a refusal with nothing to print.
                return Refuse(result, null);
            }

            Item staff = user.WornAt(WearLocation.Hold);
            if (staff == null)
            {
                return Refuse(result, HoldNothing);
            }
            if (staff.Template == null || staff.Type != ItemType.Staff)
            {
                return Refuse(result, OnlyWithStaff);
            }
            // A staff whose spell cannot fire is refused silently, before any charge is spent.
            if (!ItemCasting.CanFire(staff.SpellName))
            {
                return Refuse(result, null);
            }

            result.Item = staff;
            result.Skill = StaffSkill;
            // Spent and Beats are set before the charge test, so a staff with no charges still
            // costs the wait.
            result.Spent = true;
            result.Beats = WaitBeats;

            // With no charges left there are no lines, roll or cast, but Consume below still runs.
            if (staff.ChargesLeft > 0)
            {
                result.Lines.Add(new ActLine(ActAudience.Room, HeBrandishes));
                result.Lines.Add(new ActLine(ActAudience.Actor, YouBrandish));

                if (!Invokes(user, staff, StaffSkill, random))
                {
                    result.Lines.Add(new ActLine(ActAudience.Actor, FailToInvoke));
                    result.Lines.Add(new ActLine(ActAudience.Room, NothingHappens));
                    // Only the failed roll trains the skill here; success trains once per target
                    // inside Sweep.
                    Learn(result, user, StaffSkill, false, random);
                }
                else
                {
                    result.Invoked = true;
                    // Invoked is true even if Sweep then finds no spell or no admitted target.
                    Sweep(user, staff, inRoom, random, now, roundSeconds, ref result);
                }
            }

            // Runs on success and failure alike, so every brandish past the refusals costs a
            // charge.
            Consume(staff, ref result, HisStaffGone, StaffGone);
            return result;
        }

        private static void Sweep(
            Character user,
            Item staff,
            IReadOnlyList<Character> inRoom,
            IRandomSource random,
            float now,
            float roundSeconds,
            ref WandResult result)
        {
            if (inRoom == null)
            {
                return;
            }

            // An unknown spell ends the sweep quietly, with no casts and no learning.
            SpellInfo? spell = SpellTable.Find(staff.SpellName);
            if (spell == null)
            {
                return;
            }

            TargetType column = spell.Value.target;
            foreach (Character target in inRoom)
            {
                // Admits filters each character in the room against the spell's target column.
                if (target == null || !Admits(column, user, target))
                {
                    continue;
                }

                // Each admitted character gets a separate cast at the staff's spell level, with no
                // object target.
                ItemCastResult fired = ItemCasting.Cast(
                    user, staff.SpellName, staff.SpellLevel, target, null,
                    random, inRoom, now, roundSeconds);
                result.Casts.Add(fired);
                // A learning roll after every cast, so three admitted targets mean three chances
                // to improve.
                Learn(result, user, StaffSkill, true, random);
            }
        }

        /// <summary>
        /// The target column, against the room: self names the brandisher, defensive
        /// your own kind, offensive anyone else.
        /// </summary>
        private static bool Admits(TargetType column, Character user, Character other)
        {
            switch (column)
            {
                // Ignore falls through to CharSelf, so a spell with no target touches only the
                // brandisher.
                case TargetType.Ignore:
                case TargetType.CharSelf:
                    return other == user;
                case TargetType.CharOffensive:
                    // Offensive picks whoever differs from the user in NPC status: a player hits
                    // NPCs, and an NPC hits players.
                    return user.IsNpc != other.IsNpc;
                case TargetType.CharDefensive:
                    // Defensive picks those who share the user's NPC status, the user included.
                    return user.IsNpc == other.IsNpc;
                // Any other column, such as object spells, admits no one, so brandishing it casts
                // nothing.
                default:
                    return false;
            }
        }

        /// <summary>do_zap - a blank argument with a fighter to hand zaps the fight</summary>
        public static WandResult Zap(
            Character user,
            string argument,
            Character victim,
            Item targetObject,
            IReadOnlyList<Character> inRoom,
            IRandomSource random,
            float now = 0f,
            float roundSeconds = 0f)
        {
            WandResult result = New();
            if (user == null)
            {
                return Refuse(result, null);
            }

            // A null, empty or whitespace-only argument counts as blank.
            bool hasArgument = argument != null && argument.Trim().Length > 0;
            if (!hasArgument && user.Fighting == null)
            {
                // A blank zap works only while fighting; otherwise it is refused before the wand
                // is even looked at.
                return Refuse(result, ZapWhat);
            }

            Item wand = user.WornAt(WearLocation.Hold);
            if (wand == null)
            {
                return Refuse(result, HoldNothing);
            }
            if (wand.Template == null || wand.Type != ItemType.Wand)
            {
                return Refuse(result, OnlyWithWand);
            }

            // A blank argument overrides any victim or object the caller passed in.
            if (!hasArgument)
            {
                // The blank-argument entry into combat: the opponent, no object.
                victim = user.Fighting;
                targetObject = null;
                if (victim == null)
                {
                    return Refuse(result, ZapWhat);
                }
            }
            else if (victim == null && targetObject == null)
            {
                // With an argument, the caller's lookup must have found a victim or an object.
                return Refuse(result, CannotFindIt);
            }

            // A victim takes precedence over an object.
            if (victim != null)
            {
                // If both were found, the object is dropped and only the victim is zapped.
                targetObject = null;
            }

            result.Item = wand;
            result.Skill = WandSkill;
            result.Victim = victim;
            result.TargetObject = targetObject;
            result.Spent = true;
            result.Beats = WaitBeats;

            if (wand.ChargesLeft > 0)
            {
                if (victim != null)
                {
                    // A victim zap has three audiences: the room minus the victim, the user and
                    // the victim.
                    result.Lines.Add(new ActLine(ActAudience.RoomExceptVictim, HeZapsVictim));
                    result.Lines.Add(new ActLine(ActAudience.Actor, YouZapVictim));
                    result.Lines.Add(new ActLine(ActAudience.Victim, HeZapsYou));
                }
                else
                {
                    result.Lines.Add(new ActLine(ActAudience.Room, HeZapsObject));
                    result.Lines.Add(new ActLine(ActAudience.Actor, YouZapObject));
                }

                if (!Invokes(user, wand, WandSkill, random))
                {
                    result.Lines.Add(new ActLine(ActAudience.Actor, SmokeAndSparks));
                    result.Lines.Add(new ActLine(ActAudience.Room, HisSmokeAndSparks));
                    Learn(result, user, WandSkill, false, random);
                }
                else
                {
                    result.Invoked = true;
                    // A single cast at the wand's spell level, on the victim or on the object.
                    result.Casts.Add(ItemCasting.Cast(
                        user, wand.SpellName, wand.SpellLevel, victim, targetObject,
                        random, inRoom, now, roundSeconds));
                    Learn(result, user, WandSkill, true, random);
                }
            }

            // Like brandish, the charge goes whether the roll took or not.
            Consume(wand, ref result, HisWandGone, WandGone);
            return result;
        }

        /// <summary>
        /// The three lists are created up front, so later steps can add to them without null
        /// checks.
        /// </summary>
        private static WandResult New()
        {
            return new WandResult
            {
                Lines = new List<ActLine>(),
                Casts = new List<ItemCastResult>(),
                Learned = new List<SkillLearned>()
            };
        }

        private static WandResult Refuse(WandResult result, string message)
        {
            // The lists stay empty and Spent stays false, so nothing was used up.
            result.Refused = true;
            result.Message = message;
            return result;
        }

        /// <summary>the charge ticks off, and the item is destroyed on its last</summary>
        private static void Consume(
            Item item, ref WandResult result, string roomLine, string actorLine)
        {
            // The decrement comes before the test, so an item with 1 charge drops to 0 and is
            // destroyed by this use.
            item.ChargesLeft--;
            if (item.ChargesLeft > 0)
            {
                return;
            }

            // The destroy lines are queued after the use lines; the caller removes the item when
            // Destroyed is set.
            result.Lines.Add(new ActLine(ActAudience.Room, roomLine));
            result.Lines.Add(new ActLine(ActAudience.Actor, actorLine));
            result.Destroyed = true;
        }

        private static void Learn(
            WandResult result, Character user, string skillName, bool success, IRandomSource random)
        {
            // Improvements are appended to the result's Learned list for the caller to report.
            SkillOutcomes.Learn(
                result.Learned, user, skillName, success, random, Difficulty);
        }
    }
}
